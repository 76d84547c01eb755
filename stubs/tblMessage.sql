-- Work.dat / Regist.dat (Access file) の tblMessage。OleDb スタンドインは SQLite ファイルとして開く。
-- 作り方: sqlite3 Work.dat < stubs/tblMessage.sql
CREATE TABLE tblMessage (fldCh INTEGER NOT NULL PRIMARY KEY, fldComment TEXT NOT NULL DEFAULT '');
INSERT INTO tblMessage (fldCh, fldComment) VALUES
 (1, ''), (2, ''), (3, ''), (4, ''), (5, ''), (6, ''), (7, ''), (8, ''), (9, ''),
 (10, '挨拶メッセージ'), (11, '終了メッセージ'), (12, '保留音');
