using System;
using System.Collections.Generic;

namespace Miaou
{
    partial class Module1
    {
        #region Message helper functions

        internal static MiaouMsg CopyMsg(MiaouMsg msg, MiaouMsg src)
        {
            msg.Time = src.Time;
            msg.Handled = src.Handled;
            msg.Type = src.Type;
            msg.Text = src.Text;
            msg.Source = src.Source;
            msg.Target = src.Target;
            return msg;
        }

        internal static void TrimTrailingNewline(MiaouMsg msg)
        {
            int length = msg.Text.Length;
            // Only one '\n' is removed, so "a\r\n" becomes "a\r"; empty text is left as it is.
            if (length > 0 && msg.Text[length - 1] == '\n')
                msg.Text = msg.Text.Remove(length - 1, 1);
        }

        internal static long GetMsgTimestamp(MiaouMsg msg)
        {
            return msg.Time;
        }

        internal static void MarkMsgHandled(MiaouMsg msg)
        {
            msg.Handled = true;
        }

        #endregion

        #region Message stash functions

        internal static bool IsNotDuplicateMsg(MiaouMsgStash stash, MiaouMsg msg)
        {
            int count = stash.Count;
            // True when the stash is empty or the new time is more than 5 past the last entry's; a
            // gap of exactly 5 gives false.
            if (count != 0 && GetMsgTimestamp(msg) - GetMsgTimestamp(stash[count - 1]) <= 5)
                return false;
            return true;
        }

        internal static void ClearStash(MiaouMsgStash stash)
        {
            // Resetting the cursor keeps a stale index from skipping messages added later.
            stash.Clear();
            stash.Cursor = 0;
        }

        internal static void ResetStashCursor(MiaouMsgStash stash)
        {
            stash.Cursor = 0;
        }

        internal static bool TryReadNextMsg(MiaouMsgStash stash, MiaouMsg msg)
        {
            if (stash.Cursor < stash.Count)
            {
                int index = stash.Cursor;
                stash.Cursor++;
                // The cursor moves before the copy, and entries are copied into the caller's
                // message, so the stash entries are not handed out.
                CopyMsg(msg, stash[index]);
                return true;
            }
            return false;
        }

        #endregion
    }
}
