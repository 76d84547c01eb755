/*
 * Event data for the text editor: a cursor correction for input, the start and length of a copy,
 * and the insert position and length of a paste.
 */
using System;

namespace SoundApp.Control
{
    /// <summary>
    /// 文章入力イベントのデータ
    /// </summary>
    public class TextInputEventArgs : EventArgs
    {
        //! カーソル位置の補正(改行を挿入したときは改行の文字数)
        public int CharOffset { get; set; }
    }

    /// <summary>
    /// 文章コピーイベントのデータ
    /// </summary>
    public class TextCopyEventArgs : EventArgs
    {
        public int StartIndex { get; set; }
        public int CopyCharNum { get; set; }
    }

    /// <summary>
    /// 文章貼り付けイベントのデータ
    /// </summary>
    public class TextPasteEventArgs : EventArgs
    {
        /// <summary>
        /// Together with InsertCharNum, this gives the span of inserted text, from InsertIndex to
        /// InsertIndex + InsertCharNum.
        /// </summary>
        public int InsertIndex { get; set; }
        public int InsertCharNum { get; set; }
    }
}
