/*
 * Holds a display text, a visibility flag, a command string and a grid row and column, with no
 * behaviour.
 */
using System;

namespace DORVOLIO.Services
{
    public class Home
    {
        public String text { get; set; }
        public bool IsVisible { get; set; }
        public String Command { get; set; }
        public int GridRow { get; set; }
        public int GridColumn { get; set; }


    }
}
