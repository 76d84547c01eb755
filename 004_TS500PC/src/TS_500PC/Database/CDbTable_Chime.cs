/*
 * Reads the t_Chime and t_UseChime tables of a SQLite file and updates single t_Chime rows. Each
 * public method opens a fresh CSqLite on the stored path into _db and closes it once its work is
 * done. On failure, ErrorMessage takes the wrapper's message and the method returns false.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Data.SQLite;
using System.Linq;

namespace TS_500PC.Database
{
	public class CDbTable_Chime
	{
		#region SQL文字列

		/// <summary>
		/// {0} is the table, {1} the key column in WHERE and {2} to {4} the updated columns;
		/// WriteChime's value array lists id, repeat, comment and PBS comment, the same order as
		/// :p01 to :p04.
		/// </summary>
		private const string SQL_UPDATE_CHIME = "UPDATE \"{0}\" SET \"{2}\" = :p02, \"{3}\" = :p03, \"{4}\" = :p04 WHERE \"{1}\" = :p01";

		#endregion

		/// <summary>
		/// Overwritten at the start of each public method, so nothing in it carries from one call
		/// to the next.
		/// </summary>
		private CSqLite _db = null;

		/// <summary>
		/// Set only on failure and never cleared, so after a successful call it may still hold an
		/// older message.
		/// </summary>
		public string ErrorMessage { get; private set; }
		private string _DatabaseFilePath = string.Empty;

		/// <summary>
		/// Initialize DB Class
		/// </summary>
		/// <param name="databaseFilePath">DBファイル名（フルパス）</param>
		public CDbTable_Chime(string databaseFilePath)
		{
			_DatabaseFilePath = databaseFilePath;
		}

		/// <summary>
		/// チャイムテーブルを読込
		/// </summary>
		/// <param name="chimeTbl"></param>
		/// <returns></returns>
		public bool ReadChimeTbl(ref List<Entities.T_CHIME> chimeTbl)
		{
			_db = new CSqLite(_DatabaseFilePath);
			if (!_db.Open())
			{
				ErrorMessage = _db.ErrorMessage;
				return false;
			}

			var dc = new DataContext(_db.Conn);
			// The table query is deferred, so ToList must run while the connection is open; an
			// empty table gives an empty list.
			chimeTbl = dc.GetTable<Entities.T_CHIME>().ToList();

			_db.Close(true);

			return true;
		}

		/// <summary>
		/// 使用可能チャイム読み込み処理
		/// </summary>
		/// <param name="useChime"></param>
		/// <returns></returns>
		public bool ReadUseChime(ref int[] useChime)
		{
			_db = new CSqLite(_DatabaseFilePath);
			if (!_db.Open())
			{
				ErrorMessage = _db.ErrorMessage;
				return false;
			}

			var dc = new DataContext(_db.Conn);
			var useTbl = dc.GetTable<Entities.T_USE_CHIME>().ToList();

			_db.Close(true);

			// Only UseFlag values are kept and no order is requested, so array positions follow
			// the returned row order, not ChimeId values.
			useChime = useTbl.Select(x => x.UseFlag).ToArray();

			return true;
		}

		/// <summary>
		/// Update Chime Table
		/// </summary>
		/// <param name="id">チャイムＩＤ</param>
		/// <param name="repeat">リピート回数</param>
		/// <param name="comment">チャイム名称</param>
		/// <param name="commentPBS">チャイム名称(PBS用)</param>
		/// <returns></returns>
		public bool WriteChime(int id, int repeat, string comment, string commentPBS)
		{
			bool ret = true;

			_db = new CSqLite(_DatabaseFilePath);
			if (!_db.Open())
			{
				ErrorMessage = _db.ErrorMessage;
				return false;
			}
			// The single UPDATE runs in a transaction; if it cannot start, the connection is
			// closed before returning false.
			if (!_db.StartTransaction())
			{
				ErrorMessage = _db.ErrorMessage;
				_db.Close(true);
				return false;
			}

			string sqTxt = string.Empty;
			CSqLite.stParameter param = new CSqLite.stParameter();
			SetUpdateParam(ref sqTxt, ref param);
			// Index-aligned with the Type and Size arrays: Int32 id, Int32 repeat count, then the
			// two strings.
			param.Value = new object[] { id, repeat, comment, commentPBS };
			if (!_db.ExecNonQuery(sqTxt, param))
			{
				ErrorMessage = _db.ErrorMessage;
				ret = false;
			}

			if (ret)
			{
				_db.Commit();
			}
			else
			{
				// ErrorMessage was already set from the failed statement before the rollback.
				_db.Rollback();
			}

			_db.Close(true);

			return ret;
		}


		#region Private Function
		/// <summary>
		/// クエリのパラメタ設定
		/// </summary>
		/// <param name="sqlText"></param>
		/// <param name="Param"></param>
		private void SetUpdateParam(ref string sqlText, ref CSqLite.stParameter Param)
		{
			// Produces UPDATE "t_Chime" SET "RepeatCount" = :p02, "Comment" = :p03, "CommentPBS" =
			// :p04 WHERE "ChimeId" = :p01, the column names T_CHIME maps.
			sqlText = string.Format(SQL_UPDATE_CHIME, "t_Chime", "ChimeId", "RepeatCount", "Comment", "CommentPBS");
			Param.Type = new DbType[] { DbType.Int32, DbType.Int32, DbType.String, DbType.String };
			Param.Size = new int[] { sizeof(int), sizeof(int), 30, 18 };
			Param.Direction = new ParameterDirection[] { ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input, ParameterDirection.Input };
		}

		#endregion
	}
}
