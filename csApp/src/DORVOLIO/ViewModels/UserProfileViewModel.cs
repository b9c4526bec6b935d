/*
 * Builds the data for the profile screen from the shared GlobalValue singleton, plus a clock.
 * UserProfileViewModel copies the signed-in user's ID, name and e-mail from 用户权限. It also uses
 * reflection to list the names of the rights that are set. UserProfile raises PropertyChanged only
 * for PIC, so later changes to its other properties do not reach a bound view. ClockViewModel
 * updates its time once a second.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DORVOLIO.Models;
using DORVOLIO.Services;
using Microsoft.Extensions.DependencyInjection;
using Xamarin.Forms;

namespace DORVOLIO.ViewModels
{
    /// <summary>The profile that UserProfilePage shows: the signed-in staff member.</summary>
    public class UserProfileViewModel
    {
        public UserProfile User { get; }

        public UserProfileViewModel()
        {
            // The service provider must be built before this constructor runs; GetRequiredService
            // throws if GlobalValue is not registered.
            var 权限 = csApp.Startup.serviceProvider.GetRequiredService<GlobalValue>().用户权限;
            // GetFields returns only public fields, so a right held as a property is never listed.
            // Every true bool field is named except 已登录.
            User = new UserProfile
            {
                ID = 权限.EmployeeID,
                Username = 权限.EmployeName,
                Email = 权限.Email,
                // The rights the user holds, by name.
                FavoriteTech = typeof(Authoritys).GetFields()
                    .Where(f => f.FieldType == typeof(bool) && f.Name != nameof(Authoritys.已登录) && (bool)f.GetValue(权限))
                    .Select(f => f.Name).ToList()
            };
        }
    }

    public class UserProfile : INotifyPropertyChanged
    {
        int? pic;
        public int? ID { get; set; }
        /// <summary>The photo's file name stem, set once the photo is on this device.</summary>
        public int? PIC
        {
            get => pic;
            // The event fires on every assignment, even when the value is the same.
            set { pic = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(PIC))); }
        }
        public string Username { get; set; }
        public string Email { get; set; }
        public List<ImageSource> TopFollowers { get; set; } = new List<ImageSource>();
        public List<string> FavoriteTech { get; set; } = new List<string>();
        public List<string> Achievements { get; set; } = new List<string>();

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>The current time, updated every second.</summary>
    public class ClockViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set at construction, so a view has a time to show before the first tick.
        /// </summary>
        public DateTime DateTime { get; private set; } = DateTime.Now;

        public ClockViewModel()
        {
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                DateTime = DateTime.Now;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DateTime)));
                // Returning true makes Device.StartTimer call this again after the next second.
                return true;
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
