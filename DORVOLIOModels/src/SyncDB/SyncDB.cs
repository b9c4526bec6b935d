/*
 * Defines two FreeSql-mapped record types that use Json.NET opt-in serialization. SyncRecord holds
 * one entry's department, name, path, revision and plan text, plus an optional sync time. SyncLog
 * holds a department, an optional date and a remark.
 */
using System;
using Newtonsoft.Json;
using FreeSql.DataAnnotations;
namespace DORVOLIO.Models.SyncDB
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SyncRecord
    {
        /// <summary>
        /// This has no JsonProperty, so opt-in serialization leaves the id out of JSON output and
        /// ignores it on input.
        /// </summary>
        public Guid id { get; set; }
        [JsonProperty]
        [Column(DbType = "nvarchar(128)")]
        public string fulldpname { get; set; }
        [JsonProperty]
        [Column(DbType = "nvarchar(200)")]
        public string department { get; set; }
        [JsonProperty]
        [Column(DbType = "nvarchar(128)")]
        public string Revision { get; set; }
        [JsonProperty]
        [Column(DbType = "nvarchar(128)")]
        public string name { get; set; }
        [JsonProperty]
        [Column(DbType = "nvarchar(400)")]
        public string path { get; set; }
        [JsonProperty]
        [Column(DbType = "nvarchar(128)")]
        public string plan { get; set; }
        [JsonProperty]
        public DateTime? syncDate { get; set; }
    }
    [JsonObject(MemberSerialization.OptIn)]
    public class SyncLog
    {
        /// <summary>
        /// Like SyncRecord.id, this is omitted from JSON because it lacks JsonProperty.
        /// </summary>
        public Guid id { get; set; }
        [JsonProperty]
        [Column(DbType = "nvarchar(200)")]
        public string department { get; set; }
        [JsonProperty]
        public DateTime? date { get; set; }
        [JsonProperty]
        [Column(DbType = "nvarchar(2000)")]
        public string remark { get; set; }
    }
}
