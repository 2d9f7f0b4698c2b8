/*
 * Attribute that holds one text string, which ToDescription reads back to label enum members.
 */
using System;

namespace ElvoVex
{
    public class EnumDescription : Attribute
    {
        private readonly string _text;

        public EnumDescription(string text)
        {
            _text = text;
        }

        public string Text
        {
            get { return _text; }
        }
    }
}
