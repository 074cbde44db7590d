using System.Collections.Generic;

namespace Miaou
{
    class MiaouMsgStash : List<MiaouMsg>
    {
        /// <summary>
        /// Index of the next entry TryReadNextMsg returns; 0 replays from the start.
        /// </summary>
        public int Cursor;
    }
}
