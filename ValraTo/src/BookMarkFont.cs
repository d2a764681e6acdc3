/*
 * Holds three public string fields, _color, _face and _size, with no validation or behavior.
 */
namespace ValraTo
{
    public class BookMarkFont
    {

        public string _color;
        public string _face;
        public string _size;

    }
}
