/*
 * Maps seven SQLite tables to classes through LINQ to SQL Table and Column attributes, and reads
 * the four comment tables into lists of those classes. The general and school chime and message
 * tables share one layout: an integer key CommentID, two comment strings and a PBS comment string,
 * all declared NOT NULL. CDbTable_Comment keeps only the file path; each read creates a local
 * CSqLite, opens it, builds a DataContext on its connection, materializes the rows and then closes
 * the connection. If opening fails, the method sets ErrorMessage, returns false and leaves its ref
 * lists untouched.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SQLite;
using System.Linq;

namespace TS_500PC.Entities
{
	[Table(Name = "t_GeneralChime")]
	public class T_GEN_CHM
	{
		/// <summary>
		/// The key column CommentID is exposed as ChimeId; the same pairing is used in all four
		/// comment tables, the message tables included.
		/// </summary>
		[Column(Name = "CommentID", IsPrimaryKey = true, DbType = "INT NOT NULL", CanBeNull = false)]
		public int ChimeId { get; set; }			

		[Column(Name = "Comment1", DbType = "VarChar NOT NULL", CanBeNull = false)]
		public string Comment1 { get; set; }

		[Column(Name = "Comment2", DbType = "VarChar NOT NULL", CanBeNull = false)]
		public string Comment2 { get; set; }
		
		[Column(Name = "CommentPBS", DbType = "VarChar NOT NULL", CanBeNull = false)]
		public string CommentPBS { get; set; }
	}

	[Table(Name = "t_GeneralMessage")]
	public class T_GEN_MSG
	{
		[Column(Name = "CommentID", IsPrimaryKey = true, DbType = "INT NOT NULL", CanBeNull = false)]
		public int ChimeId { get; set; }

		[Column(Name = "Comment1", DbType = "VarChar NOT NULL", CanBeNull = false)]
		public string Comment1 { get; set; }

		[Column(Name = "Comment2", DbType = "VarChar NOT NULL", CanBeNull = false)]
		public string Comment2 { get; set; }

		[Column(Name = "CommentPBS", DbType = "VarChar NOT NULL", CanBeNull = false)]
		public string CommentPBS { get; set; }
	}

	[Table(Name = "t_SchoolChime")]
	public class T_SCH_CHM
	{
		[Column(Name = "CommentID", IsPrimaryKey = true, DbType = "INT NOT NULL", CanBeNull = false)]
		public int ChimeId { get; set; }

		[Column(Name = "Comment1", DbType = "VarChar NOT NULL", CanBeNull = false)]
		public string Comment1 { get; set; }

		[Column(Name = "Comment2", DbType = "VarChar NOT NULL", CanBeNull = false)]
		public string Comment2 { get; set; }

		[Column(Name = "CommentPBS", DbType = "VarChar NOT NULL", CanBeNull = false)]
		public string CommentPBS { get; set; }
	}

	[Table(Name = "t_SchoolMessage")]
	public class T_SCH_MSG
	{
		[Column(Name = "CommentID", IsPrimaryKey = true, DbType = "INT NOT NULL", CanBeNull = false)]
		public int ChimeId { get; set; }

		[Column(Name = "Comment1", DbType = "VarChar NOT NULL", CanBeNull = false)]
		public string Comment1 { get; set; }

		[Column(Name = "Comment2", DbType = "VarChar NOT NULL", CanBeNull = false)]
		public string Comment2 { get; set; }

		[Column(Name = "CommentPBS", DbType = "VarChar NOT NULL", CanBeNull = false)]
		public string CommentPBS { get; set; }
	}

	/// <summary>
	/// One integer UseFlag per MessageId key.
	/// </summary>
	[Table(Name = "t_UseMessage")]
	public class T_USE_MESSAGE
	{
		[Column(Name = "MessageId", IsPrimaryKey = true, DbType = "INT NOT NULL", CanBeNull = false)]
		public int MessageId { get; set; }

		[Column(Name = "UseFlag", DbType = "INT NOT NULL", CanBeNull = false)]
		public int UseFlag { get; set; }
	}

	/// <summary>
	/// Property names differ from column names here: RepeatCount maps to ChimeRepeat and Comment to
	/// ChimeName. The UPDATE in CDbTable_Chime writes by column name, so a column rename must
	/// change both places.
	/// </summary>
	[Table(Name = "t_Chime")]
	public class T_CHIME
	{
		[Column(Name = "ChimeId", IsPrimaryKey = true, DbType = "INT NOT NULL", CanBeNull = false)]
		public int ChimeId { get; set; }			//チャイムＩＤ

		[Column(Name = "RepeatCount", DbType = "INT NOT NULL", CanBeNull = false)]
		public int ChimeRepeat { get; set; }		//繰り返し回数

		[Column(Name = "Comment", DbType = "VarChar NOT NULL", CanBeNull = false)]
		public string ChimeName { get; set; }		//チャイム名称

		[Column(Name = "CommentPBS", DbType = "VarChar NOT NULL", CanBeNull = false)]
		public string ChimeNamePBS { get; set; }	//チャイム名称
	}

	/// <summary>
	/// Read by CDbTable_Chime.ReadUseChime, which keeps only the UseFlag values and drops ChimeId.
	/// </summary>
	[Table(Name = "t_UseChime")]
	public class T_USE_CHIME
	{
		[Column(Name = "ChimeId", IsPrimaryKey = true, DbType = "INT NOT NULL", CanBeNull = false)]
		public int ChimeId { get; set; }

		[Column(Name = "UseFlag", DbType = "INT NOT NULL", CanBeNull = false)]
		public int UseFlag { get; set; }
	}
}

namespace TS_500PC.Database
{
	/// <summary>
	/// Reads the comment tables only; it has no method that writes to them.
	/// </summary>
	public class CDbTable_Comment
	{
		/// <summary>
		/// Set only when opening fails and not cleared by later successful calls, so check it only
		/// after a false return.
		/// </summary>
		public string ErrorMessage { get; private set; }
		private string _dbFilePath = string.Empty;

		public CDbTable_Comment(string dbFile)
		{
			_dbFilePath = dbFile;
		}

		/// <summary>
		/// Read t_GeneralMessage Table
		/// </summary>
		/// <param name="cmtMsg"></param>
		/// <returns></returns>
		public bool ReadGeneralMessage(ref List<Entities.T_GEN_MSG> cmtMsg)
		{
			// A local wrapper, unlike the _db field in CDbTable_Chime, so separate calls on one
			// instance each work on their own connection.
			var db = new CSqLite(_dbFilePath);
			if (!db.Open())
			{
				ErrorMessage = db.ErrorMessage;
				return false;
			}

			var dc = new DataContext(db.Conn);
			// GetTable only builds a deferred query, so ToList must run before Close; rows come
			// back in whatever order the database returns.
			cmtMsg = dc.GetTable<Entities.T_GEN_MSG>().ToList();

			db.Close(true);

			return true;
		}


		/// <summary>
		/// Read t_GeneralChime Table
		/// </summary>
		/// <param name="cmtChm"></param>
		/// <returns></returns>
		public bool ReadGeneralChime(ref List<Entities.T_GEN_CHM> cmtChm)
		{
			var db = new CSqLite(_dbFilePath);
			if (!db.Open())
			{
				ErrorMessage = db.ErrorMessage;
				return false;
			}

			var dc = new DataContext(db.Conn);
			// Same open, read, close sequence as ReadGeneralMessage, against t_GeneralChime.
			cmtChm = dc.GetTable<Entities.T_GEN_CHM>().ToList();

			db.Close(true);

			return true;
		}

		/// <summary>
		/// Read t_SchoolMessage Table
		/// </summary>
		/// <param name="cmtMsg"></param>
		/// <returns></returns>
		public bool ReadSchoolMessage(ref List<Entities.T_SCH_MSG> cmtMsg)
		{
			var db = new CSqLite(_dbFilePath);
			if (!db.Open())
			{
				ErrorMessage = db.ErrorMessage;
				return false;
			}

			var dc = new DataContext(db.Conn);
			// Same sequence against t_SchoolMessage; an empty table yields an empty list, not
			// null.
			cmtMsg = dc.GetTable<Entities.T_SCH_MSG>().ToList();

			db.Close(true);

			return true;
		}


		/// <summary>
		/// Read t_SchoolChime Table
		/// </summary>
		/// <param name="cmtChm"></param>
		/// <returns></returns>
		public bool ReadSchoolChime(ref List<Entities.T_SCH_CHM> cmtChm)
		{
			var db = new CSqLite(_dbFilePath);
			if (!db.Open())
			{
				ErrorMessage = db.ErrorMessage;
				return false;
			}

			var dc = new DataContext(db.Conn);
			// Same sequence against t_SchoolChime.
			cmtChm = dc.GetTable<Entities.T_SCH_CHM>().ToList();

			db.Close(true);

			return true;
		}


		/// <summary>
		/// Read t_GeneralMessage & t_GeneralChime Table
		/// </summary>
		/// <param name="cmtMsg"></param>
		/// <param name="cmtChm"></param>
		/// <returns></returns>
		public bool ReadCommentGeneral(ref List<Entities.T_GEN_MSG> cmtMsg, ref List<Entities.T_GEN_CHM> cmtChm)
		{
			var db = new CSqLite(_dbFilePath);
			if (!db.Open())
			{
				ErrorMessage = db.ErrorMessage;
				return false;
			}

			// Both tables are read over one open connection, so a caller needing both opens the
			// file once rather than twice.
			var dc = new DataContext(db.Conn);
			cmtMsg = dc.GetTable<Entities.T_GEN_MSG>().ToList();
			// If opening failed neither list was assigned; once it succeeds both ref lists are
			// replaced.
			cmtChm = dc.GetTable<Entities.T_GEN_CHM>().ToList();

			db.Close(true);

			return true;
		}

		/// <summary>
		/// Read t_SchoolMessage & t_SchoolChime Table
		/// </summary>
		/// <param name="cmtMsg"></param>
		/// <param name="cmtChm"></param>
		/// <returns></returns>
		public bool ReadCommentSchool(ref List<Entities.T_SCH_MSG> cmtMsg, ref List<Entities.T_SCH_CHM> cmtChm)
		{
			var db = new CSqLite(_dbFilePath);
			if (!db.Open())
			{
				ErrorMessage = db.ErrorMessage;
				return false;
			}

			// Mirrors ReadCommentGeneral for the school tables, reading t_SchoolMessage then
			// t_SchoolChime on one connection.
			var dc = new DataContext(db.Conn);
			cmtMsg = dc.GetTable<Entities.T_SCH_MSG>().ToList();
			cmtChm = dc.GetTable<Entities.T_SCH_CHM>().ToList();

			// Closed only after both lists have been materialized, because each ToList needs the
			// open connection.
			db.Close(true);

			return true;
		}

	}
}
