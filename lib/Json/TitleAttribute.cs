/*
 * Attribute that carries a single title string, settable after construction.
 */
using System;

namespace Json
{
    public class TitleAttribute : Attribute
    {
        public string Title { get; set; }
        public TitleAttribute(string title) { Title = title; }
    }

}
