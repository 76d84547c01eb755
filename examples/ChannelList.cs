// torrifen の使い方: 出荷データベースのチャンネル一覧(名前は Work.dat)、チャイムとコメントを読む。
// torrifen の出力フォルダで実行する(README 参照)。
using System;
using System.Collections.Generic;
using TS_500PC.Base;
using TS_500PC.Database;
using TS_500PC.Entities;
using TS_500PC.SoundLogic;

// The same relative database path is passed to the two table classes below, and it resolves
// against the current directory.
ProgramBase._DataBaseFilePath = "at-d39s.db";
CDefines.MsgEdit = true;
CDefines.SoundDirectory = "sound\\";

var channels = new CChannelLogic();
// A failed read only prints the error, and the loop below still runs over whatever MesTbl holds.
if (!channels.ReadChannel()) Console.WriteLine("error: " + channels.ErrorMessage);
foreach (var m in channels.MesTbl)
    Console.WriteLine("CH{0:00} {1,-12} {2} 録音={3}", m.MessageChannelId, m.MessageChannelName, m.WaveFile, channels.GetExistFlag(m.MessageChannelId));

var chimes = new List<T_CHIME>();
int[] use = null;
var chimeTable = new CDbTable_Chime("at-d39s.db");
chimeTable.ReadChimeTbl(ref chimes);
chimeTable.ReadUseChime(ref use);
for (int i = 0; i < chimes.Count; i++)
    Console.WriteLine("チャイム{0} {1} 繰り返し{2} 使用={3}", chimes[i].ChimeId, chimes[i].ChimeName, chimes[i].ChimeRepeat, use[i]);

var msg = new List<T_GEN_MSG>();
var chm = new List<T_GEN_CHM>();
new CDbTable_Comment("at-d39s.db").ReadCommentGeneral(ref msg, ref chm);
foreach (var c in msg) Console.WriteLine("コメント{0} {1} {2}", c.ChimeId, c.Comment1, c.Comment2);
