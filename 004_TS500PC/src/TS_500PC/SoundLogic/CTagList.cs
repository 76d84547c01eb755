/*
 * Holds the VTML tags laid on an edited text as a flat list of elements with character positions.
 * A range tag is a start element, which carries the value and both ends, plus an end element at
 * the end position, found again by tag and position. A point tag such as a pause is a single
 * element with EndIndex -1. Adding, deleting, splitting around a paste and shifting after an edit
 * keep start and end elements in step, and range tags left with no characters are removed.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TS_500PC.SoundLogic
{
    /// <summary>
    /// VTML タグ1つ分。範囲タグは開始要素(InsertIndex=開始, EndIndex=終了)と終了要素(InsertIndex=EndIndex=終了)の組、
    /// ポーズなどの位置タグは要素1つ(EndIndex=-1)で表す。
    /// </summary>
    public class CTagListElement
    {
        /// <summary>
        /// Each alias shares the value of the member just before it, so, for example, ピッチ and PITCH
        /// compare equal.
        /// </summary>
        public enum VTML_TagSet
        {
            ACCENT,
            AccentList = ACCENT,
            アクセント = ACCENT,
            PAUSE,
            Pause = PAUSE,
            ポーズ = PAUSE,
            PHONEME,
            音素表記 = PHONEME,
            PITCH,
            ピッチ = PITCH,
            SAYAS,
            数字の読み方 = SAYAS,
            SPEED,
            速度 = SPEED,
            SUB,
            読み替え = SUB,
            VOLUME,
            音量 = VOLUME,
            BREAK,
            SENTEND,
            SELECT,
            ACCENT_STAR,
            ACCRNT_BAR,
        }

        /// <summary>
        /// 開始 aliases Start, but 終了 aliases None, the point-tag type, not End.
        /// </summary>
        public enum VTML_TagType
        {
            Start,
            開始 = Start,
            End,
            None,
            //! ポーズ(位置タグ)
            終了 = None,
        }

        //! ポーズ種別(ポーズコンボボックスの並び)
        public enum PauseTypeList
        {
            最も長いポーズ = 0,
            中程度の長さのポーズ = 1,
            最も短いポーズ = 2,
            NONE = 3,
        }

        //! アクセントの強弱(タグの値)
        public enum AccentLevel
        {
            AVAL_1 = 3,
            AVAL_2 = 4,
            AVAL_3 = 5,
            AVAL_5 = 7,
            AVAL_6 = 8,
        }

        public VTML_TagSet Tag;
        public VTML_TagType Type;
        /// <summary>
        /// Milliseconds for pauses, as UpdatePauseTime sets and GetTagInfo prints; -1 in end
        /// elements.
        /// </summary>
        public int Value;
        public int InsertIndex;
        /// <summary>
        /// An exclusive end, as the overlap tests treat ranges as [InsertIndex, EndIndex); -1 for
        /// point tags.
        /// </summary>
        public int EndIndex;
        public PauseTypeList PauseType;

        public CTagListElement(VTML_TagSet tag, VTML_TagType type, int value, int insertIndex, int endIndex, PauseTypeList pauseType)
        {
            Tag = tag;
            Type = type;
            Value = value;
            InsertIndex = insertIndex;
            EndIndex = endIndex;
            PauseType = pauseType;
        }

        /// <summary>
        /// Copies the fields into a separate object, so later in-place shifts by Update don't reach
        /// the copy.
        /// </summary>
        public CTagListElement(CTagListElement src)
            : this(src.Tag, src.Type, src.Value, src.InsertIndex, src.EndIndex, src.PauseType)
        {
        }

        /// <summary>index 位置の終了要素</summary>
        public CTagListElement(VTML_TagSet tag, int index)
            : this(tag, VTML_TagType.End, -1, index, index, PauseTypeList.NONE)
        {
        }

        /// <summary>開始要素</summary>
        public CTagListElement(VTML_TagSet tag, int value, int insertIndex, int endIndex)
            : this(tag, VTML_TagType.Start, value, insertIndex, endIndex, PauseTypeList.NONE)
        {
        }
    }

    /// <summary>
    /// 文章に付ける VTML タグの一覧
    /// </summary>
    public class CTagList : IEnumerable<CTagListElement>
    {
        private readonly List<CTagListElement> _List = new List<CTagListElement>();

        public IEnumerator<CTagListElement> GetEnumerator()
        {
            return _List.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(CTagListElement element)
        {
            _List.Add(element);
        }

        public void Clear()
        {
            _List.Clear();
        }

        /// <summary>
        /// 保存された要素をそのまま戻す
        /// </summary>
        public bool AddTag(CTagListElement.VTML_TagSet tag, CTagListElement.VTML_TagType type, int value, int insertIndex, int endIndex, CTagListElement.PauseTypeList pauseType)
        {
            // Stores the element exactly as given, with no pairing, so restored start elements
            // need their end elements restored too.
            _List.Add(new CTagListElement(tag, type, value, insertIndex, endIndex, pauseType));
            return true;
        }

        /// <summary>
        /// タグを追加する。end が -1 なら位置タグ、それ以外は開始・終了の組
        /// </summary>
        public void AddTagSet(CTagListElement.VTML_TagSet tag, int value, int start, int end, CTagListElement.PauseTypeList pauseType)
        {
            if (end < 0)
            {
                AddTag(tag, CTagListElement.VTML_TagType.None, value, start, -1, pauseType);
                return;
            }
            AddTag(tag, CTagListElement.VTML_TagType.Start, value, start, end, pauseType);
            // The end element gets value -1 and PauseType NONE; only the start keeps pauseType.
            _List.Add(new CTagListElement(tag, end));
        }

        /// <summary>
        /// タグを削除する。end が -1 なら start 位置の位置タグ、それ以外は範囲 [start, end) から範囲タグを外す
        /// </summary>
        public void Delete(CTagListElement.VTML_TagSet tag, int start, int end)
        {
            if (end < 0)
            {
                // Removes every point tag of this kind at start, duplicates included.
                _List.RemoveAll(x => x.Tag == tag && x.Type == CTagListElement.VTML_TagType.None && x.InsertIndex == start);
                return;
            }
            // Half-open overlap: [2,6) overlaps a deletion of [5,8) because 2 < 8 and 5 < 6, while
            // [2,5) does not; ToList takes a snapshot because the loop changes _List.
            foreach (var s in _List.Where(x => x.Tag == tag && x.Type == CTagListElement.VTML_TagType.Start && x.InsertIndex < end && start < x.EndIndex).ToList())
            {
                RemovePair(s);
                // 範囲の外に残る部分は組として付け直す
                if (s.InsertIndex < start)
                {
                    // For example, deleting [4,6) from a tag [2,10) keeps [2,4) here and [6,10)
                    // below.
                    AddTagSet(tag, s.Value, s.InsertIndex, start, s.PauseType);
                }
                if (end < s.EndIndex)
                {
                    AddTagSet(tag, s.Value, end, s.EndIndex, s.PauseType);
                }
            }
        }

        private void RemovePair(CTagListElement start)
        {
            _List.Remove(start);
            // Takes the first end element with the same tag and position.
            var end = _List.FirstOrDefault(x => x.Tag == start.Tag && x.Type == CTagListElement.VTML_TagType.End && x.InsertIndex == start.EndIndex);
            if (end != null)
            {
                _List.Remove(end);
            }
        }

        /// <summary>
        /// 文章の編集に合わせて位置をずらす。index は編集後のカーソル位置、distance は文字数の増減
        /// </summary>
        public void Update(int index, int distance)
        {
            if (distance == 0)
            {
                return;
            }
            foreach (var x in _List)
            {
                // Shifts positions in place on the shared element objects.
                x.InsertIndex = Shift(x.InsertIndex, index, distance);
                // Point tags keep -1.
                if (x.EndIndex >= 0)
                {
                    x.EndIndex = Shift(x.EndIndex, index, distance);
                }
            }
            // 文字が無くなった範囲タグは外す
            foreach (var s in _List.Where(x => x.Type == CTagListElement.VTML_TagType.Start && x.InsertIndex >= x.EndIndex).ToList())
            {
                RemovePair(s);
            }
        }

        /// <summary>
        /// For an insertion, index is the caret after it, so the text grew at index - distance; for
        /// example, 3 chars at 5 with the caret at 8 move position 5 to 8 and leave 4. For a
        /// deletion, the chars [index, index - distance) are gone; with distance -2 and index 4,
        /// position 7 becomes 5, positions 5 and 6 collapse to 4, and 3 stays.
        /// </summary>
        private static int Shift(int position, int index, int distance)
        {
            if (distance > 0)
            {
                return position >= index - distance ? position + distance : position;
            }
            if (position >= index - distance)
            {
                return position + distance;
            }
            return position > index ? index : position;
        }

        /// <summary>
        /// ポーズの長さを設定値から付け直す
        /// </summary>
        public void UpdatePauseTime(int shortMs, int middleMs, int longMs)
        {
            // Pauses with PauseType NONE keep their value.
            foreach (var x in _List.Where(x => x.Tag == CTagListElement.VTML_TagSet.PAUSE))
            {
                switch (x.PauseType)
                {
                    case CTagListElement.PauseTypeList.最も長いポーズ:
                        x.Value = longMs;
                        break;
                    case CTagListElement.PauseTypeList.中程度の長さのポーズ:
                        x.Value = middleMs;
                        break;
                    case CTagListElement.PauseTypeList.最も短いポーズ:
                        x.Value = shortMs;
                        break;
                }
            }
        }

        /// <summary>
        /// 文字位置にあるポーズの説明
        /// </summary>
        public string GetTagInfo(int charIndex)
        {
            // Only the first pause at that position is reported; range tags are ignored. The text
            // is the enum name and value, for example "最も短いポーズ：300ミリ秒".
            var pause = _List.FirstOrDefault(x => x.Tag == CTagListElement.VTML_TagSet.PAUSE && x.InsertIndex == charIndex);
            if (pause == null)
            {
                return string.Empty;
            }
            return string.Format("{0}：{1}ミリ秒", pause.PauseType, pause.Value);
        }

        /// <summary>
        /// 貼り付け位置をまたぐ範囲タグを、貼り付けた文字の前後に分ける
        /// </summary>
        public void SplitTag(int insertIndex, int insertCharNum)
        {
            int pasteEnd = insertIndex + insertCharNum;
            // Only ranges that strictly enclose the pasted span are split; for example, 3 chars
            // pasted at 5 into [2,12) give [2,5) and [8,12).
            foreach (var s in _List.Where(x => x.Type == CTagListElement.VTML_TagType.Start && x.InsertIndex < insertIndex && pasteEnd < x.EndIndex).ToList())
            {
                int end = s.EndIndex;
                RemovePair(s);
                AddTagSet(s.Tag, s.Value, s.InsertIndex, insertIndex, s.PauseType);
                AddTagSet(s.Tag, s.Value, pasteEnd, end, s.PauseType);
            }
        }
    }
}
