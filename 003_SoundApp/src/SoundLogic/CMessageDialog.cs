/*
 * Maps each DialogMessage to a Japanese text and an icon in a static table and shows it with
 * MessageBox. The icon also picks the buttons: Question entries get Yes/No, and every other entry
 * gets OK. The second overload adds detail text, either formatted into a {0} placeholder or
 * appended on a new line, and always uses OK buttons, even for Question entries.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace SoundApp.SoundLogic
{
    /// <summary>
    /// 画面のメッセージダイアログ
    /// </summary>
    public static class CMessageDialog
    {
        /// <summary>
        /// Every value needs an entry in _Messages, because the dictionary indexer throws
        /// KeyNotFoundException for a missing key.
        /// </summary>
        public enum DialogMessage
        {
            VoiceCreate_VoiceCreateSettingReadError,
            VoiceCreate_VoiceCreateSettingWriteError,
            VoiceCreate_ObnovikLibraryReadError,
            VoiceCreate_DictionaryFileReadError,
            /// <summary>
            /// This is a Question entry, so it returns Yes or No; Yes means discard the edits and
            /// switch channel.
            /// </summary>
            VoiceCreate_SentenceChange,
            VoiceCreate_VoiceCreateError,
            VoiceCreate_MaxLengthError,
            VoiceCreate_NoVoiceError,
            VoiceCreate_TextNullError,
            VoiceCreate_SentenceMax,
            VoiceCreate_SentenceSave,
            /// <summary>
            /// This text contains {0}, so it is meant for the detail overload; the short overload
            /// would show the placeholder literally.
            /// </summary>
            VoiceCreate_InputTextCharNumOverError,
            VoiceCreate_InputTextSpecialCharError,
            VoiceCreate_InputTextError,
            SentenceSelect_SentenceFileReadError,
            SoundImport_FolderError,
            DeleteChannel_NotSelected,
            DeleteChannel_SoundFileExist,
        }

        //! メッセージ、ボタン、アイコン
        private static readonly Dictionary<DialogMessage, KeyValuePair<string, MessageBoxIcon>> _Messages = new Dictionary<DialogMessage, KeyValuePair<string, MessageBoxIcon>>
        {
            { DialogMessage.VoiceCreate_VoiceCreateSettingReadError, Error("音声合成の設定の読み込みに失敗しました。") },
            { DialogMessage.VoiceCreate_VoiceCreateSettingWriteError, Error("音声合成の設定の保存に失敗しました。") },
            { DialogMessage.VoiceCreate_ObnovikLibraryReadError, Error("音声合成ライブラリの読み込みに失敗しました。\n音声の再生と割付はできません。") },
            { DialogMessage.VoiceCreate_DictionaryFileReadError, Error("ユーザー辞書の読み込みに失敗しました。") },
            { DialogMessage.VoiceCreate_SentenceChange, Question("文章が変更されています。\n変更を破棄してチャンネルを切り替えますか？") },
            { DialogMessage.VoiceCreate_VoiceCreateError, Error("音声の作成に失敗しました。") },
            { DialogMessage.VoiceCreate_MaxLengthError, Warning("作成した音声が長すぎます。文章を短くしてください。") },
            { DialogMessage.VoiceCreate_NoVoiceError, Warning("音声が作成されませんでした。") },
            { DialogMessage.VoiceCreate_TextNullError, Warning("文章を入力してください。") },
            { DialogMessage.VoiceCreate_SentenceMax, Warning("保存できる文章の数を超えています。\n上書きする文章を選択してください。") },
            { DialogMessage.VoiceCreate_SentenceSave, Information("文章を保存しました。") },
            { DialogMessage.VoiceCreate_InputTextCharNumOverError, Warning("入力できる文字数を超えています。（超過文字数：{0}）") },
            { DialogMessage.VoiceCreate_InputTextSpecialCharError, Warning("使用できない文字が含まれています。") },
            { DialogMessage.VoiceCreate_InputTextError, Warning("全角文字以外は貼り付けできません。") },
            { DialogMessage.SentenceSelect_SentenceFileReadError, Error("文章ファイルの読み込みに失敗しました。") },
            { DialogMessage.SoundImport_FolderError, Error("出力先のファイルを作成できませんでした。") },
            { DialogMessage.DeleteChannel_NotSelected, Warning("削除するチャンネルを選択してください。") },
            { DialogMessage.DeleteChannel_SoundFileExist, Question("選択したチャンネルの音声を削除します。\nよろしいですか？") },
        };

        /// <summary>
        /// These four helpers pair a text with its icon, and the icon alone decides the buttons in
        /// ShowMessageDialog.
        /// </summary>
        private static KeyValuePair<string, MessageBoxIcon> Error(string text) { return new KeyValuePair<string, MessageBoxIcon>(text, MessageBoxIcon.Error); }
        private static KeyValuePair<string, MessageBoxIcon> Warning(string text) { return new KeyValuePair<string, MessageBoxIcon>(text, MessageBoxIcon.Warning); }
        private static KeyValuePair<string, MessageBoxIcon> Information(string text) { return new KeyValuePair<string, MessageBoxIcon>(text, MessageBoxIcon.Information); }
        private static KeyValuePair<string, MessageBoxIcon> Question(string text) { return new KeyValuePair<string, MessageBoxIcon>(text, MessageBoxIcon.Question); }

        public static DialogResult ShowMessageDialog(DialogMessage msg, string caption)
        {
            var message = _Messages[msg];
            // 確認(Question)ははい・いいえで答える
            MessageBoxButtons buttons = message.Value == MessageBoxIcon.Question ? MessageBoxButtons.YesNo : MessageBoxButtons.OK;
            return MessageBox.Show(message.Key, caption, buttons, message.Value);
        }

        /// <summary>
        /// 詳細(エラー内容など)を添えて表示する
        /// </summary>
        public static DialogResult ShowMessageDialog(DialogMessage msg, string detail, string caption)
        {
            // Example: InputTextCharNumOverError with a detail of "3" shows "…（超過文字数：3）", while
            // DictionaryFileReadError puts the error message on a second line.
            var message = _Messages[msg];
            // 詳細の入る位置({0})がなければ改行して後ろに付ける
            string text = message.Key.Contains("{0}") ? string.Format(message.Key, detail) : message.Key + "\n" + detail;
            return MessageBox.Show(text, caption, MessageBoxButtons.OK, message.Value);
        }
    }
}
