/*
 * Keeps one XML sentence-definition document in memory (_Xdoc) and reads and edits it for a voice
 * tool. The document holds numbered Template and UserSentence sections, plus a separate
 * FileSentence form that is built and parsed as a string. OpenSentenceFile or CreateNewFile fills
 * _Xdoc, the read, write, delete and renumber methods then work on it, and SaveFile writes it out.
 * Each tag list is stored as VTMLTag child elements of a Sentence, with optional attributes left
 * out when they hold their default value. Failures mostly return false and leave the text in
 * ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;

namespace TS_500PC.SoundLogic
{
  class CSentenceFileLogic
  {
    // ディフォルトテンプレート文章
    public struct VoiceSentence
    {
      /// <summary>
      /// Both fields are left null by the default struct constructor; only the two-argument
      /// constructor sets them.
      /// </summary>
      public string Title;
      public string Text;

      public VoiceSentence(string title, string text)
      {
        this.Title = title;
        this.Text = text;
      }
    }
    //------------------------------------------------------------
    #region 定数
    private const string elmRoot = "VoiceCreateSentence";
    private const string elmTemplate = "Template";
    private const string elmUserSentence = "UserSentence";
    private const string elmFileSentence = "FileSentence";
    private const string elmSentence = "Sentence";
    private const string elmMessage = "Message";
    private const string elmVtmlTag = "VTMLTag";
    private const string atrMax = "max";
    private const string atrType = "type";
    private const string atrNumber = "number";
    private const string atrTitle = "title";
    private const string atrTag = "tag";
    private const string atrValue = "value";
    private const string atrInsertIndex = "insertIndex";
    private const string atrEndIndex = "endIndex";
    private const string atrPauseType = "pauseType";
    #endregion
    //------------------------------------------------------------
    private string _ErrorMessage = string.Empty;
    /// <summary>
    /// Default sentences written into a new definition file; ○ marks the spots a user fills in. The
    /// entry at position i is stored as Sentence number i+1.
    /// </summary>
    private string[] _Template = {  "はい、○○会社でございます。折角お電話いただきましたが、本日の業務は終了いたしました。当社の業務時間は、平日の午前○時○分から午後○時○分までとなっております。誠に恐れ入りますが、業務時間内に、改めてお電話をいただきますようお願いいたします。お電話ありがとうございました。",
                                    "はい、○○会社でございます。折角お電話いただきましたが、本日の業務は終了いたしました。恐れ入りますが、業務時間内に、改めてお電話をいただきますようお願いいたします。お電話ありがとうございました。",
                                    "はい、○○会社でございます。折角お電話いただきましたが、土曜、日曜、祝祭日はお休みをいただいております。なお、当社の業務時間は、平日の午前○時○分から午後○時○分までとなっております。誠に恐れ入りますが、業務時間内に、改めてお電話をいただきますようお願いいたします。お電話ありがとうございました。",
                                    "はい、○○会社でございます。折角お電話いただきましたが、土曜、日曜、祝祭日はお休みをいただいております。誠に恐れ入りますが、当社の業務時間内に、改めてお電話をいただきますようお願いいたします。お電話ありがとうございました。",
                                    "はい、○○会社でございます。折角お電話いただきましたが、○月○日から○月○日まで夏期休暇の為、お休みをいただいております。○月○日より平常業務となりますので、誠に恐れ入りますが、改めてお電話をいただきますようお願いいたします。お電話ありがとうございました。",
                                    "はい、○○会社でございます。折角お電話いただきましたが、○月○日から○月○日まで夏期休暇の為、お休みをいただいております。誠に恐れ入りますが、当社の業務時間内に、改めてお電話をいただきますようお願いいたします。お電話ありがとうございました。",
                                    "はい、○○会社でございます。折角お電話いただきましたが、○月○日から○月○日まで年末年始のお休みをいただいております。○月○日より平常業務となりますので、誠に恐れ入りますが、改めてお電話をいただきますようお願いいたします。お電話ありがとうございました。",
                                    "はい、○○会社でございます。折角お電話いただきましたが、○月○日から○月○日まで年末年始のお休みをいただいております。誠に恐れ入りますが、当社の業務時間内に、改めてお電話をいただきますようお願いいたします。お電話ありがとうございました。",
                                    "はい、○○会社でございます。折角お電話いただきましたが、○月○日から○月○日まで社員研修のためお休みをいただいております。○月○日より平常業務となりますので、誠に恐れ入りますが、改めてお電話をいただきますようお願いいたします。お電話ありがとうございました。",
                                    "はい、○○会社でございます。折角お電話いただきましたが、○月○日から○月○日まで臨時休業とさせていただいております。○月○日より平常業務となりますので、誠に恐れ入りますが、改めてお電話をいただきますようお願いいたします。お電話ありがとうございました。",
                                    "はい、○○会社でございます。",
                                    "お電話ありがとうございました。"};
    /// <summary>
    /// Parallel to _Template: CreateNewFile reads _Title[idx] for every template index, so this
    /// array must be at least as long as _Template (both hold 12 entries).
    /// </summary>
    private string[] _Title = { "業務終了　A",
                                "業務終了　B",
                                "土日祝日　A",
                                "土日祝日　B",
                                "夏期休暇　A",
                                "夏期休暇　B",
                                "年末年始　A",
                                "年末年始　B",
                                "社員研修",
                                "臨時休業",
                                "挨拶メッセージ",
                                "終了メッセージ"};



    /// <summary>
    /// 定義ファイル内のテンプレート文章の数を返します。
    /// </summary>
    public int TemplateSentenceNum
    {
      get
      {
        // Counts the built-in array, not the Sentence elements in a loaded file, so it stays 12
        // whatever the file holds.
        return _Template.Length;
      }
    }
    /// <summary>
    /// 最後のエラーメッセージを返します。
    /// </summary>
    public string ErrorMessage
    {
      get
      {
        // Holds only the most recent failure text. Some false returns (WriteUserSentence at
        // capacity, DeleteUserSentence with no match) leave it as it was.
        return this._ErrorMessage;
      }
    }
    /// <summary>
    /// Shared by every method. ReadFileSentenceText, ReadFileSentenceTag and WriteFileSentence
    /// replace it, so a later SaveFile writes whatever document was set last.
    /// </summary>
    XDocument _Xdoc;
    //
    public CSentenceFileLogic()
    {
      // Starts as an empty document with no root, so the queries below find nothing until a file
      // is opened or created.
      this._Xdoc = new XDocument();
    }
    /// <summary>
    /// ボイスツールの定義ファイルを開きます。
    /// </summary>
    /// <remarks>
    /// ファイルが存在しない場合は新規に作成してファイルを開きます。
    /// </remarks>
    /// <returns>
    /// ファイルを開けたかどうか
    /// </returns>
    public bool OpenSentenceFile(string file)
    {
      // A missing file is not an error: defaults are created and saved, and the method returns
      // true.
      if (System.IO.File.Exists(file))
      {
        try
        {
          this._Xdoc = XDocument.Load(file);
        }
        catch (Exception exp)
        {
          // On a load failure _Xdoc keeps its earlier content.
          this._ErrorMessage = exp.Message;
          return false;
        }
      }
      else
      {
        // Any exception from CreateNewFile, such as a failed save, is not caught here and reaches
        // the caller.
        this.CreateNewFile(file);
      }
      return true;
    }
    /// <summary>
    /// ボイスツールの定義ファイルを新規に作成します。
    /// </summary>
    public void CreateNewFile(string file)
    {
      XElement[] templates = new XElement[this._Template.Length];
      for (int idx = 0; idx < this._Template.Length; idx++)
      {
        // Numbers start at 1, so the template at array index 0 becomes number 1.
        templates[idx] = new XElement(elmSentence,
          new XAttribute(atrNumber, idx + 1),
          new XAttribute(atrTitle, this._Title[idx]),
          new XElement(elmMessage, _Template[idx]));
      }

      // The new root holds a Template section whose max equals the template count and an empty
      // UserSentence section capped at 100 entries. The file is saved straight away.
      this._Xdoc = new XDocument(new XDeclaration("1.0", "Shift-JIS", "yes"),
          new XElement(elmRoot, 
            new XElement(elmTemplate,
              new XAttribute(atrMax, this.TemplateSentenceNum),
              templates),
            new XElement(elmUserSentence,
              new XAttribute(atrMax, 100)
          )));
      this._Xdoc.Save(file);
    }
    /// <summary>
    /// ボイスツールの定義ファイルを保存します。
    /// </summary>
    public void SaveFile(string file)
    {
      // Writes all changes made since the last open or create, including the numbering changes
      // from UpdateUserSentenceIndex.
      this._Xdoc.Save(file);
    }
    /// <summary>
    /// 定義ファイルからテンプレート文章を読みこみます
    /// </summary>
    public bool ReadTemplateText(ref System.Collections.Generic.List<VoiceSentence> sentence)
    {
      try
      {
        // Descendants also finds Sentence elements nested deeper under Template, not only its
        // direct children.
        var Sentences = from elem in this._Xdoc.Descendants(elmTemplate).Descendants(elmSentence) select elem;
        foreach (var elem in Sentences)
        {
          // A missing number attribute or non-numeric text throws and is caught below, so the
          // method returns false with the exception text.
          int idx = int.Parse(elem.Attribute(atrNumber).Value);

          // The caller must pass a list already holding at least as many entries as the highest
          // stored number; each entry is replaced in place. With 12 entries, number 3 replaces
          // index 2, number 13 fails with the count-mismatch message, and number 0 makes
          // RemoveAt(-1) throw.
          if ((idx - 1) < sentence.Count)
          {
            // Removing and then inserting at the same index replaces that entry, so the list
            // length does not change.
            sentence.RemoveAt(idx - 1);
            sentence.Insert(idx - 1, new VoiceSentence(elem.Attribute(atrTitle).Value, elem.Element(elmMessage).Value));
          }
          else
          {
            this._ErrorMessage = "登録されているテンプレート数が合いません。\r\n";
            return false;
          }
        }
      }
      catch (Exception exp)
      {
        this._ErrorMessage = exp.Message;
        return false;
      }
      return true;
    }
    /// <summary>
    /// 定義ファイルからテンプレート文章に付属するタグ情報を読みこみます。
    /// </summary>
    public bool ReadTemplateTag(int index, ref CTagList tag)
    {
      return true;
    }
    /// <summary>
    /// 定義ファイルからユーザー定義文章を読みこみます。
    /// </summary>
    public bool ReadUserSentenceText(ref System.Collections.Generic.List<VoiceSentence> sentence)
    {
      try
      {
        // Reads the same way as ReadTemplateText, but from the UserSentence section. Entries read
        // before a failure stay replaced in the caller's list.
        var Sentences = from elem in _Xdoc.Descendants(elmUserSentence).Descendants(elmSentence) select elem;

        foreach (var elem in Sentences)
        {

          int idx = int.Parse(elem.Attribute(atrNumber).Value);

          if ((idx - 1) < sentence.Count)
          {
            sentence.RemoveAt(idx - 1);
            sentence.Insert(idx - 1, new VoiceSentence(elem.Attribute(atrTitle).Value, elem.Element(elmMessage).Value));
          }
          else
          {
            this._ErrorMessage = "登録されている文章数が合いません。\r\n";
            return false;
          }
        }
      }
      catch (Exception exp)
      {
        this._ErrorMessage = exp.Message;
        return false;
      }
      return true;
    }
    /// <summary>
    /// 定義ファイルからユーザー定義文章に付属するタグ情報を読みこみます。
    /// </summary>
    public bool ReadUserSentenceTag(int index, ref CTagList tag)
    {
      try
      {
        // index is zero-based here and matches number index+1. The query is deferred, so Count()
        // and First() each run it again.
        var Sentences = from elem in this._Xdoc.Descendants(elmUserSentence).Descendants(elmSentence)
                        where int.Parse(elem.Attribute(atrNumber).Value) == (index + 1) select elem;
        // Any count other than exactly one, including zero, returns false with the
        // duplicate-number message.
        if (Sentences.Count() == 1)
        {
          foreach (var el in Sentences.First().Elements(elmVtmlTag))
          {
            // Reads back what the write methods store. Enum values are parsed from their names,
            // and a missing value or endIndex becomes -1 while a missing pauseType becomes NONE.
            // Tags are appended to the caller's list, which is not cleared first.
            tag.AddTag((CTagListElement.VTML_TagSet)Enum.Parse(typeof(CTagListElement.VTML_TagSet), el.Attribute(atrTag).Value),
              (CTagListElement.VTML_TagType)Enum.Parse(typeof(CTagListElement.VTML_TagType), el.Attribute(atrType).Value),
              el.Attributes(atrValue).Any() ? int.Parse(el.Attribute(atrValue).Value) : -1,
              int.Parse(el.Attribute(atrInsertIndex).Value),
              el.Attributes(atrEndIndex).Any() ? int.Parse(el.Attribute(atrEndIndex).Value) : -1,
              el.Attributes(atrPauseType).Any() ? (CTagListElement.PauseTypeList)Enum.Parse(typeof(CTagListElement.PauseTypeList), el.Attribute(atrPauseType).Value) : CTagListElement.PauseTypeList.NONE);
          }
        }
        else
        {
          this._ErrorMessage = "同じ番号の文章が複数存在しています。\r\n";
          return false;
        }
      }
      catch (Exception exp)
      {
        this._ErrorMessage = exp.Message;
        return false;
      }
      return true;
    }

    /// <summary>
    /// 定義ファイルからユーザー定義文章（種別毎）に付属するタグ情報を読みこみます。
    /// </summary>
    public bool ReadUserSentenceTag(int type, int index, ref CTagList tag)
    {
      return true;
    }

    /// <summary>
    /// ユーザー定義ファイルに文章を追加します。
    /// </summary>
    public bool WriteUserSentence(string title, string text, CTagList tag)
    {
      try
      {

        // Only direct Sentence children are counted, so the new number is count+1. This assumes
        // the stored numbers run 1 to count, which UpdateUserSentenceIndex restores after
        // DeleteUserSentence.
        int sentence_num = this._Xdoc.Descendants(elmUserSentence).Elements(elmSentence).Count();

        // At or above max (100 in a new file) the method returns false without adding anything.
        // Example: with 100 entries stored, 100 <= 100 stops the write.
        if (int.Parse(this._Xdoc.Descendants(elmUserSentence).Attributes(atrMax).First().Value) <= sentence_num)
        {
          return false;
        }
        //ユーザー定義文章を書き込む領域にSentenceエレメントを追加
        this._Xdoc.Descendants(elmUserSentence)
          .First()
          .Add(new XElement(elmSentence,
            new XAttribute(atrNumber, sentence_num+1),
            new XAttribute(atrTitle, title),
            new XElement(elmMessage, text)
          ));

        // Each tag always stores tag, type and insertIndex. value and endIndex are written only
        // when not -1, and pauseType only when not NONE, which matches the defaults the readers
        // fill in.
        foreach (var el in tag)
        {
          // The XAttribute constructor writes the enum values as their names, so Enum.Parse can
          // read them back.
          var e = new XElement(elmVtmlTag,
            new XAttribute(atrTag, el.Tag),
            new XAttribute(atrType, el.Type),
            new XAttribute(atrInsertIndex, el.InsertIndex));
          if (el.Value != -1)
          {
            e.Add(new XAttribute(atrValue, el.Value));
          }
          if (el.EndIndex != -1)
          {
            e.Add(new XAttribute(atrEndIndex, el.EndIndex));
          }
          if (el.PauseType != CTagListElement.PauseTypeList.NONE)
          {
            e.Add(new XAttribute(atrPauseType, el.PauseType));
          }
          //追加したSentenceエレメントにタグを追加
          this._Xdoc.Descendants(elmUserSentence)
            .Elements(elmSentence).Where(x => int.Parse(x.Attribute(atrNumber).Value) == (sentence_num + 1))
            .First()
            .Add(e);
        }
      }
      catch (Exception exp)
      {
        this._ErrorMessage = exp.Message;
        return false;
      }
      return true;
    }
    /// <summary>
    /// ユーザー定義ファイル（種別毎）に文章を追加します。
    /// </summary>
    public bool WriteUserSentence(int type, string text, CTagList tag)
    {
      return true;
    }
    /// <summary>
    /// ユーザー定義ファイルの文章を上書きします。
    /// </summary>
    public bool OverWriteUserSentence(int index, string title, string text, CTagList tag)
    {
      try
      {
        //上書きするエレメント
        var e = this._Xdoc.Descendants(elmUserSentence).Elements(elmSentence).Where(x => int.Parse(x.Attribute(atrNumber).Value) == (index + 1)).First();
        //エレメントにタイトル、文章をセット
        e.Attribute(atrTitle).Value = title;
        // A missing title attribute or Message element throws here after earlier changes were
        // already made, so the sentence can be left partly updated.
        e.Element(elmMessage).Value = text;
        //エレメントが含むタグをすべて削除
        e.Elements(elmVtmlTag).Remove();
        //エレメントにVTMLのタグをセット
        foreach (var el in tag)
        {
          var ex = new XElement(elmVtmlTag,
            new XAttribute(atrTag, el.Tag),
            new XAttribute(atrType, el.Type),
            new XAttribute(atrInsertIndex, el.InsertIndex));
          if (el.Value != -1)
          {
            ex.Add(new XAttribute(atrValue, el.Value));
          }
          if (el.EndIndex != -1)
          {
            ex.Add(new XAttribute(atrEndIndex, el.EndIndex));
          }
          if (el.PauseType != CTagListElement.PauseTypeList.NONE)
          {
            ex.Add(new XAttribute(atrPauseType, el.PauseType));
          }
          e.Add(ex);
        }
      }
      catch (Exception exp)
      {
        this._ErrorMessage = exp.Message;
        return false;
      }
      return true;
    }

    /// <summary>
    /// ユーザー定義ファイル（種別毎）を上書きします。
    /// </summary>
    public bool OverWriteUserSentence(int type, int index, string text, CTagList tag)
    {
      return true;
    }

    /// <summary>
    /// ユーザー定義ファイルから文章を削除
    /// </summary>
    public bool DeleteUserSentence(int index)
    {
      try
      {
        // Unlike the read and overwrite methods, index is compared with the stored number as it
        // is, so it is one-based here. Deleting number 2 leaves a gap until
        // UpdateUserSentenceIndex runs.
        if (this._Xdoc.Descendants(elmUserSentence).Elements(elmSentence).Any(x => int.Parse(x.Attribute(atrNumber).Value) == index))
        {
          // Only the first match is removed, so if a number appears twice one copy stays.
          this._Xdoc.Descendants(elmUserSentence).Elements(elmSentence).Where(x => int.Parse(x.Attribute(atrNumber).Value) == index).First().Remove();
        }
        else
        {
          return false;
        }
      }
      catch (Exception exp)
      {
        this._ErrorMessage = exp.Message;
        return false;
      }
      return true;
    }
    /// <summary>
    /// ユーザー定義ファイルの文章No.を更新
    /// </summary>
    public bool UpdateUserSentenceIndex()
    {
      try
      {
        int num = 1;
        // OrderBy sorts every element before the loop starts, so changing numbers inside the loop
        // does not change the order. Example: stored numbers 1, 3, 4 become 1, 2, 3 in the same
        // relative order.
        foreach (var elem in this._Xdoc.Descendants(elmUserSentence).Elements(elmSentence).OrderBy(x => int.Parse(x.Attribute(atrNumber).Value)))
        {
          elem.Attribute(atrNumber).Value = num.ToString();
          num++;
        }
      }
      catch (Exception exp)
      {
        this._ErrorMessage = exp.Message;
        return false;
      }
      return true;
    }

    /// <summary>
    /// ユーザー定義ファイル（種別毎）から文章を削除
    /// </summary>
    public bool DeleteUserSentence(int type, int index)
    {
      return true;
    }
    /// <summary>
    /// 定義ファイルに登録されているファイル変換文章を返します。
    /// </summary>
    public bool ReadFileSentenceText(string doc, ref string text)
    {
      try
      {
        // Replaces the shared document with the parsed string, so the opened definition file is no
        // longer held in memory.
        this._Xdoc = XDocument.Parse(doc);
        // Only the Message of the first Sentence under FileSentence is returned. The XML parser
        // turns line breaks into '\n', so they are widened back to CR+LF here.
        text = this._Xdoc.Descendants(elmFileSentence).Descendants(elmSentence).Elements(elmMessage).First().Value.Replace("\n","\r\n");//XMLに登録されている改行コード('\n')をエディタで使用している形CR+LF('\r\n')に変更する
      }
      catch (Exception exp)
      {
        this._ErrorMessage = exp.Message;
        return false;
      }
      return true;
    }
    /// <summary>
    /// ファイル変換文章の内のタグ情報を定義ファイルから読み込む
    /// </summary>
    public bool ReadFileSentenceTag(string doc, ref CTagList tag)
    {
      try
      {
        // Also replaces the shared document, which is why callers pass the same string that
        // ReadFileSentenceText received.
        this._Xdoc = XDocument.Parse(doc);
        
        var Sentences = from elem in this._Xdoc.Descendants(elmFileSentence).Descendants(elmSentence) select elem;
        // Exactly one FileSentence sentence is required; zero or several give the duplicate-number
        // message.
        if (Sentences.Count() == 1)
        {
          foreach (var el in Sentences.First().Elements(elmVtmlTag))
          {
            tag.AddTag((CTagListElement.VTML_TagSet)Enum.Parse(typeof(CTagListElement.VTML_TagSet), el.Attribute(atrTag).Value),
              (CTagListElement.VTML_TagType)Enum.Parse(typeof(CTagListElement.VTML_TagType), el.Attribute(atrType).Value),
              el.Attributes(atrValue).Any() ? int.Parse(el.Attribute(atrValue).Value) : -1,
              int.Parse(el.Attribute(atrInsertIndex).Value),
              el.Attributes(atrEndIndex).Any() ? int.Parse(el.Attribute(atrEndIndex).Value) : -1,
              el.Attributes(atrPauseType).Any() ? (CTagListElement.PauseTypeList)Enum.Parse(typeof(CTagListElement.PauseTypeList), el.Attribute(atrPauseType).Value) : CTagListElement.PauseTypeList.NONE);
          }
        }
        else
        {
          this._ErrorMessage = "同じ番号の文章が複数存在しています。\r\n";
          return false;
        }
      }
      catch (Exception exp)
      {
        this._ErrorMessage = exp.Message;
        return false;
      }
      return true;
    }
    /// <summary>
    /// ファイル変換文章を定義ファイルに書き込む
    /// </summary>
    public string WriteFileSentence(string text, CTagList tag)
    {
      // Builds a new document with one FileSentence that holds a single Sentence with no number or
      // title. The result is returned, not saved to disk.
      this._Xdoc = new XDocument(new XDeclaration("1.0", "Shift-JIS", "yes"),
          new XElement(elmRoot, new XElement(elmFileSentence)));
      this._Xdoc.Descendants(elmFileSentence).First().Add(
        new XElement(elmSentence,
          new XElement(elmMessage, text)));
      // Tags are encoded with the same optional-attribute rules as WriteUserSentence, so
      // ReadFileSentenceTag can parse them back.
      foreach (var el in tag)
      {
        var e = new XElement(elmVtmlTag,
          new XAttribute(atrTag, el.Tag),
          new XAttribute(atrType, el.Type),
          new XAttribute(atrInsertIndex, el.InsertIndex));
        if (el.Value != -1)
        {
          e.Add(new XAttribute(atrValue, el.Value));
        }
        if (el.EndIndex != -1)
        {
          e.Add(new XAttribute(atrEndIndex, el.EndIndex));
        }
        if (el.PauseType != CTagListElement.PauseTypeList.NONE)
        {
          e.Add(new XAttribute(atrPauseType, el.PauseType));
        }
        this._Xdoc.Descendants(elmFileSentence).Elements(elmSentence).First().Add(e);
      }
      // XDocument.ToString leaves out the XML declaration, so it is added in front to keep the
      // Shift-JIS header in the returned text.
      return this._Xdoc.Declaration.ToString() + "\r\n" + this._Xdoc.ToString();
    }
  }
}
