/*
 * Holds app-wide settings and lookup lists in one mutable object exposed through I全局变量, such as
 * folder paths, screen size, category lists, a rights object and a shared Stopwatch. Most
 * properties are plain auto-properties that raise no change events. Only IsBusy, SyncInfo and
 * Syncprogress go through SetProperty, so bindings refresh for those three alone. The constructor
 * fills the year list once, so it does not roll forward while the object lives.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
namespace DORVOLIO.Models;

public class 全局变量 : I全局变量, INotifyPropertyChanged
{
    public string FolderPath { get; set; }
    public string FolderPathDSID { get; set; }
    public List<Products> Fruits { get; set; }
    public double ScreenHeight { get; set; }
    public double ScreenWidth { get; set; }
    public List<Categories> 类别表 { get; set; }
    public List<int> 类别IDlist { get; set; }
    public List<string> 类别list { get; set; }
    public string DBsqlVer { get; set; } = "";
    public Authoritys 用户权限 { get; set; } = new Authoritys();
    public Stopwatch swpub { get; set; } = new();

    public string[] 月份 { get; set; } = {
            "一月","二月","三月","四月","五月","六月",
            "七月","八月","九月","十月","十一月","十二月" };
    public List<int> 年份列表 { get; set; }
    public string Identifier { get; set; }
    public double rowHeight { get; set; } = 100;

    public 全局变量()
    {
        年份列表 = new List<int> { };
        for (int i = 0; i < 10; i++)
        {
            // Counts back from the current year, newest first: if the current year is Y, the list
            // runs Y, Y-1, down to Y-9, ten entries in all.
            年份列表.Add(DateTime.Now.Year - i);
        }
    }
    bool isBusy;
    public bool IsBusy
    {
        get => isBusy;
        set => SetProperty(ref isBusy, value);
    }

    string syncInfo;
    public string SyncInfo
    {
        get => syncInfo;
        set => SetProperty(ref syncInfo, value);
    }

    double syncprogress;
    public double Syncprogress
    {
        get => syncprogress;
        set => SetProperty(ref syncprogress, value);
    }
    protected bool SetProperty<T>(ref T backingStore, T value,
        [CallerMemberName] string propertyName = "",
        Action onChanged = null)
    {
        // Equal values return false with no event, so setting the same value twice notifies
        // listeners only once.
        if (EqualityComparer<T>.Default.Equals(backingStore, value))
            return false;

        backingStore = value;
        onChanged?.Invoke();
        OnPropertyChanged(propertyName);
        return true;
    }
    public event PropertyChangedEventHandler PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
