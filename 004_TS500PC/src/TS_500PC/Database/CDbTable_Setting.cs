/*
 * Reads and writes the t_Setting key/value rows through CSqLite. Each method opens its own
 * connection to the default database path and closes and disposes it before returning. When a step
 * fails, the method copies the connection's ErrorMessage. Reading maps the whole table to
 * T_SETTING objects with LINQ to SQL. Writing updates the rows one at a time inside a single
 * transaction, so one failed update rolls back every earlier one from the same call.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Linq;

namespace TS_500PC.Database
{
    /// <summary>
    /// t_Setting テーブルクラス
    /// </summary>
    public class CDbTable_Setting
    {
        /// <summary>
        /// Parameters bind by position: :p01 is the new value, and :p02 and :p03 form the key. A
        /// Section/KeyName pair that is not in the table matches no row and is not inserted, yet
        /// the call still counts as a success.
        /// </summary>
        private const string SQL_UPDATE_SETTING = "UPDATE \"t_Setting\" SET \"KeyValue\" = :p01 WHERE \"Section\" = :p02 AND \"KeyName\" = :p03";

        public string ErrorMessage { get; private set; }

        /// <summary>
        /// 設定の読み込み
        /// </summary>
        public bool ReadSystemSetting(ref List<Entities.T_SETTING> setTbl)
        {
            CSqLite db = new CSqLite();
            if (!db.Open())
            {
                ErrorMessage = db.ErrorMessage;
                return false;
            }

            var dc = new DataContext(db.Conn);
            // ToList runs the query at once, so the list is fully loaded before Close disposes the
            // connection; the caller's list reference is replaced, not merged.
            setTbl = dc.GetTable<Entities.T_SETTING>().ToList();

            db.Close(true);
            return true;
        }

        /// <summary>
        /// 設定の書き込み(セクションとキーで更新)
        /// </summary>
        public bool WriteSystemSetting(List<Entities.T_SETTING> setTbl)
        {
            bool ret = true;
            CSqLite db = new CSqLite();
            if (!db.Open())
            {
                ErrorMessage = db.ErrorMessage;
                return false;
            }
            if (!db.StartTransaction())
            {
                ErrorMessage = db.ErrorMessage;
                db.Close(true);
                return false;
            }

            // One parameter set is reused for every row and only Value changes, in the order the
            // SQL needs: value, section, key name.
            CSqLite.stParameter param = new CSqLite.stParameter();
            param.Type = new DbType[] { DbType.String, DbType.String, DbType.String };
            param.Size = new int[] { 50, 50, 50 };
            param.Direction = new ParameterDirection[] { ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input };
            foreach (Entities.T_SETTING data in setTbl)
            {
                param.Value = new object[] { data.KeyValue, data.Section, data.KeyName };
                if (!db.ExecNonQuery(SQL_UPDATE_SETTING, param))
                {
                    ErrorMessage = db.ErrorMessage;
                    ret = false;
                    // Stops at the first failed update; ret false makes the rollback below undo
                    // the rows already updated in this call.
                    break;
                }
            }

            if (ret) { db.Commit(); } else { db.Rollback(); }
            db.Close(true);
            return ret;
        }
    }
}
