using System;

namespace Miaou
{
    class MiaouMsg
    {
        public long Time;
        public int Type;
        /// <summary>
        /// Strings start empty so a new message's Text length can be read.
        /// </summary>
        public string Source = "";
        public string Target = "";
        public string Text = "";
        public bool Handled;
    }
}
