-- SoundApp が初回起動時にコピーする設定データベース at-d39s.db (ビルドで sqlite3 により作成)
CREATE TABLE t_Message (
 MessageId INTEGER NOT NULL PRIMARY KEY,
 MessageChannelId INTEGER NOT NULL,
 MessageChannelName VARCHAR(30) NOT NULL DEFAULT '',
 WaveFile VARCHAR(200) NOT NULL,
 RecordLength INTEGER NOT NULL DEFAULT 0,
 ViewColor INTEGER NOT NULL DEFAULT 16777215,
 ObnovikFlag INTEGER NOT NULL DEFAULT 0,
 UseFlag INTEGER NOT NULL DEFAULT 1,
 ExistFlag INTEGER NOT NULL DEFAULT 0,
 Format INTEGER NOT NULL DEFAULT 0);
INSERT INTO t_Message (MessageId, MessageChannelId, MessageChannelName, WaveFile) VALUES
 (1, 1, '', 'MSG01.WAV'), (2, 2, '', 'MSG02.WAV'), (3, 3, '', 'MSG03.WAV'), (4, 4, '', 'MSG04.WAV'),
 (5, 5, '', 'MSG05.WAV'), (6, 6, '', 'MSG06.WAV'), (7, 7, '', 'MSG07.WAV'), (8, 8, '', 'MSG08.WAV'),
 (9, 9, '', 'MSG09.WAV'), (10, 10, '挨拶メッセージ', 'MSG10.WAV'), (11, 11, '終了メッセージ', 'MSG11.WAV'), (12, 12, '保留音', 'MSG12.WAV');
CREATE TABLE t_UseMessage (MessageId INTEGER NOT NULL PRIMARY KEY, UseFlag INTEGER NOT NULL);
INSERT INTO t_UseMessage SELECT MessageId, 1 FROM t_Message;
CREATE TABLE t_Setting (Section VARCHAR(50) NOT NULL, KeyName VARCHAR(50) NOT NULL, KeyValue VARCHAR(50), PRIMARY KEY (Section, KeyName));
INSERT INTO t_Setting VALUES
 ('Obnovik', 'Speed', '100'), ('Obnovik', 'Volume', '100'), ('Obnovik', 'Pitch', '100'),
 ('Obnovik', 'PouseLong', '1000'), ('Obnovik', 'PouseMiddle', '500'), ('Obnovik', 'PouseShort', '200');
CREATE TABLE t_Chime (ChimeId INTEGER NOT NULL PRIMARY KEY, RepeatCount INTEGER NOT NULL, Comment VARCHAR(30) NOT NULL, CommentPBS VARCHAR(18) NOT NULL);
INSERT INTO t_Chime VALUES (1, 1, 'チャイム1', 'ﾁｬｲﾑ1'), (2, 1, 'チャイム2', 'ﾁｬｲﾑ2'), (3, 1, 'チャイム3', 'ﾁｬｲﾑ3');
CREATE TABLE t_UseChime (ChimeId INTEGER NOT NULL PRIMARY KEY, UseFlag INTEGER NOT NULL);
INSERT INTO t_UseChime VALUES (1, 1), (2, 1), (3, 0);
CREATE TABLE t_GeneralMessage (CommentID INTEGER NOT NULL PRIMARY KEY, Comment1 VARCHAR NOT NULL, Comment2 VARCHAR NOT NULL, CommentPBS VARCHAR NOT NULL);
CREATE TABLE t_GeneralChime (CommentID INTEGER NOT NULL PRIMARY KEY, Comment1 VARCHAR NOT NULL, Comment2 VARCHAR NOT NULL, CommentPBS VARCHAR NOT NULL);
CREATE TABLE t_SchoolMessage (CommentID INTEGER NOT NULL PRIMARY KEY, Comment1 VARCHAR NOT NULL, Comment2 VARCHAR NOT NULL, CommentPBS VARCHAR NOT NULL);
CREATE TABLE t_SchoolChime (CommentID INTEGER NOT NULL PRIMARY KEY, Comment1 VARCHAR NOT NULL, Comment2 VARCHAR NOT NULL, CommentPBS VARCHAR NOT NULL);
INSERT INTO t_GeneralMessage VALUES (1, '営業時間', '案内', 'ｴｲｷﾞｮｳｼﾞｶﾝ'), (2, '休業日', '案内', 'ｷｭｳｷﾞｮｳﾋﾞ');
INSERT INTO t_GeneralChime VALUES (1, '開始', 'チャイム', 'ｶｲｼ'), (2, '終了', 'チャイム', 'ｼｭｳﾘｮｳ');
INSERT INTO t_SchoolMessage VALUES (1, '始業', '案内', 'ｼｷﾞｮｳ'), (2, '下校', '案内', 'ｹﾞｺｳ');
INSERT INTO t_SchoolChime VALUES (1, '授業開始', 'チャイム', 'ｼﾞｭｷﾞｮｳｶｲｼ'), (2, '授業終了', 'チャイム', 'ｼﾞｭｷﾞｮｳｼｭｳﾘｮｳ');
