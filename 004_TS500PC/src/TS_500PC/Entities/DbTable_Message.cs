/*
 * Maps two SQLite tables to classes for LINQ to SQL. t_Message holds one row per message channel,
 * keyed by MessageId. t_Setting holds string values keyed by the Section and KeyName pair. The
 * Column attributes carry the column names, so a property can be renamed without changing its
 * column as long as Name stays.
 */
using System.Data.Linq.Mapping;

namespace TS_500PC.Entities
{
    /// <summary>
    /// チャンネル(メッセージ)一覧。MessageId がキー
    /// </summary>
    [Table(Name = "t_Message")]
    public class T_MESSAGE
    {
        [Column(Name = "MessageId", IsPrimaryKey = true, DbType = "INT NOT NULL", CanBeNull = false)]
        public int MessageId { get; set; }

        [Column(Name = "MessageChannelId", DbType = "INT NOT NULL", CanBeNull = false)]
        public int MessageChannelId { get; set; }

        /// <summary>
        /// String columns without NOT NULL may load as null, unlike the int columns marked
        /// CanBeNull = false.
        /// </summary>
        [Column(Name = "MessageChannelName", DbType = "VarChar")]
        public string MessageChannelName { get; set; }

        [Column(Name = "WaveFile", DbType = "VarChar")]
        public string WaveFile { get; set; }

        [Column(Name = "RecordLength", DbType = "INT NOT NULL", CanBeNull = false)]
        public int RecordLength { get; set; }

        [Column(Name = "ViewColor", DbType = "INT NOT NULL", CanBeNull = false)]
        public int ViewColor { get; set; }

        [Column(Name = "ObnovikFlag", DbType = "INT NOT NULL", CanBeNull = false)]
        public int ObnovikFlag { get; set; }

        [Column(Name = "UseFlag", DbType = "INT NOT NULL", CanBeNull = false)]
        public int UseFlag { get; set; }

        [Column(Name = "ExistFlag", DbType = "INT NOT NULL", CanBeNull = false)]
        public int ExistFlag { get; set; }

        [Column(Name = "Format", DbType = "INT NOT NULL", CanBeNull = false)]
        public int Format { get; set; }
    }

    /// <summary>
    /// システム設定(セクション・キー・値)
    /// </summary>
    [Table(Name = "t_Setting")]
    public class T_SETTING
    {
        /// <summary>
        /// Section and KeyName are both key columns, so a setting is identified by the pair;
        /// WriteSystemSetting uses the same pair in its WHERE clause.
        /// </summary>
        [Column(Name = "Section", IsPrimaryKey = true, DbType = "VarChar NOT NULL", CanBeNull = false)]
        public string Section { get; set; }

        [Column(Name = "KeyName", IsPrimaryKey = true, DbType = "VarChar NOT NULL", CanBeNull = false)]
        public string KeyName { get; set; }

        /// <summary>
        /// The only nullable column here, and the only one WriteSystemSetting changes.
        /// </summary>
        [Column(Name = "KeyValue", DbType = "VarChar")]
        public string KeyValue { get; set; }
    }
}
