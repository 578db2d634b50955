/*
 * Pairs a message text with a Point position; the one-argument constructor leaves point at its
 * default (0, 0).
 */
using System.Drawing;

namespace WelvaTro
{
    class MessageItem
    {
        public string msg { get; set; }
        public Point point { get; set; }
         public MessageItem(string _msg)
        {
            msg = _msg;
        }
        public MessageItem(string _msg, Point _point)
        {
            msg = _msg;
            point = _point;
        }
    }
}
