/*
 * Groups three integer settings with Y, Cb and Cr float components in one mutable value type.
 */
namespace ElvoVex {
    public struct ChromaKeyParams {
        public int foreground;
        public int background;
        public int edge;
        public float Y;
        public float Cb;
        public float Cr;
        /// <summary>
        /// Y, Cb and Cr arrive as integers and widen to float, so fractional values need direct
        /// field assignment.
        /// </summary>
        public ChromaKeyParams(
                int _fg,
                int _bg,
                int _ed,
                int _Y,
                int _Cb,
                int _Cr) {
            foreground = _fg;
            background = _bg;
            edge = _ed;
            Y = _Y;
            Cb = _Cb;
            Cr = _Cr;
        }
    }
}
