using System;
using System.Windows.Forms;

namespace MDC4_GUI
{
    /// <summary>
    /// Dimensions general class; object size, location, etc
    /// </summary>
    public static class Dimensions
    {
        //System variables
        private static int miDPI = 96;
        /// <summary>
        /// Defaults are pixel sizes for 96 DPI and a 230-pixel page. Rescale overwrites every field
        /// listed here.
        /// </summary>
        private static int miPageWidth = 230;
        private static int miScrollWidth = 10;

        //Input areas
        public static int StartTop = 3;
        public static int BoxHeight = 21;
        public static int BoxVSpace = 25;
        public static int BoxUnitWidth = 70;
        public static int BoxNoUnitWidth = 108;
        public static int BoxLeft = 115;
        public static int NumberClearWidth = 88;
        public static int UnitsWidth = 40;
        public static int UnitsLeft = 185;

        //Separater area
        public static int SeperatorTop = 3;
        public static int SeperatorVSpace = 8;

        //Header area
        public static int HeaderTop = 6;
        public static int HeaderHeight = 17;
        public static int HeaderVSpace = 28;
        public static int HeaderLeft = 3;
        public static int HeaderWidth = 200;
        public static int HeaderLineTop = 23;

        //Label area
        public static int LabelHeight = 16;
        public static int LabelTop = 2;

        //Button area
        public static int ButtonHeight = 22;
        public static int ButtonVSpace = 26;          
        public static int Button1Width = 105;          
        public static int Button2Width = 108;         
        public static int Button3Width = 218;        
        public static int Button1Left = 5;

        //Combo box area
        public static int ComboHeight = 22;         
        public static int ComboVSpace = 26;
        public static int ComboLargeVSpace = 44;    //Save, Print area
        public static int ComboLargeTop = 18;       //Save, Print area
        public static int CommentVSpace = 60;        
        public static int CommentHeight = 58;
        public static int ComboLargeWidth = 220;   

        //Check box area
        public static int CheckHeight = 18;
        public static int CheckVSpace = 21;      
        public static int Check5Left = 25;

        /// <summary>
        /// Rescale the  form DPIwise and with width of page
        /// </summary>
        public static void Rescale(int iDPI, int iPageWidth)
        {
            // These must be stored before any ScaleDPI call below, because ScaleDPI reads miDPI.
            miDPI = iDPI;
            miPageWidth = iPageWidth;
            miScrollWidth = Obritor.Win32.GetSystemMetrics(Obritor.Win32.SM_CXVSCROLL);     // Get scrollbar width

            UnitsWidth = ScaleDPI(40);
            HeaderLeft = ScaleDPI(3);
            Button1Left = ScaleDPI(5);         //Button 1 and 2 begin at left
            Check5Left = ScaleDPI(25);

            
            // The widths below use HeaderLeft and UnitsWidth, so those must already be scaled
            // above. Example: page 240, scrollbar 17 and 96 DPI give BoxLeft 120, BoxNoUnitWidth
            // 100 and BoxUnitWidth 63.
            BoxLeft = miPageWidth / 2;         //Half of page width
            BoxNoUnitWidth = BoxLeft - miScrollWidth - HeaderLeft;
            BoxUnitWidth = BoxLeft - miScrollWidth - UnitsWidth;        //Number box + Units width
            NumberClearWidth = BoxNoUnitWidth - ScaleDPI(21) + 1;
            // The units label starts where the number box ends. With the example above that is 120
            // + 63 = 183.
            UnitsLeft = BoxLeft + BoxUnitWidth;

            //Horizontal size

            //Header line width and text width
            HeaderWidth = miPageWidth - (2 * HeaderLeft) - miScrollWidth;

            Button2Width = BoxNoUnitWidth;
            Button1Width = BoxLeft - (2 * Button1Left);
            // With the same example, HeaderWidth is 240 - 6 - 17 = 217 and Button3Width is 217 - 5
            // + 3 = 215.
            Button3Width = HeaderWidth - Button1Left + HeaderLeft;

            ComboLargeWidth = HeaderWidth;

            //Vertical size

            // All
            StartTop = ScaleDPI(3);      //From top of form to first box
            BoxHeight = ScaleDPI(21);
            BoxVSpace = ScaleDPI(25);

            SeperatorTop = ScaleDPI(3);
            SeperatorVSpace = ScaleDPI(8);

            HeaderTop = ScaleDPI(6);
            HeaderHeight = ScaleDPI(17);
            HeaderVSpace = ScaleDPI(28);
            HeaderLineTop = ScaleDPI(23);

            LabelHeight = ScaleDPI(16);
            LabelTop = ScaleDPI(2);

            //Buttons
            ButtonHeight = ScaleDPI(22);
            ButtonVSpace = ScaleDPI(26);

            //Combo boxes
            ComboHeight = ScaleDPI(22);
            ComboVSpace = ScaleDPI(26);
            ComboLargeVSpace = ScaleDPI(44);
            ComboLargeTop = ScaleDPI(18);
            CommentVSpace = ScaleDPI(60);
            CommentHeight = ScaleDPI(58);
            
            //Checkboxes
            CheckHeight = ScaleDPI(18);
            CheckVSpace = ScaleDPI(21);
        }

        /// <summary>
        /// Scale a vertical length DPI wise.
        /// </summary>
        /// <param name="iHeight">Vertical Height</param>
        /// <returns>DPI wise changed height</returns>
        public static int ScaleDPI(int iHeight)
        {
            // Multiply before dividing so small sizes keep precision. Integer division still
            // truncates: 21 at 120 DPI gives 2520 / 96 = 26, not 26.25.
            return iHeight * miDPI / 96;
        }
    }
}
