/*
 * Holds one text style as string values, and either renders it as CSS declarations or checks
 * whether a given set of values describes the same style.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace galvaTo
{
    struct TextStyle
    {
        public int ID;
        public String FontColor;
        public String FontFace;
        public String FontSize;
        public String ShadowLevel;
        public String ShadowColor;

        /// <summary>
        /// Emits one declaration per line, and FontSize gets a "px" suffix, so it must be a bare
        /// number such as "12".
        /// </summary>
        public String GetTextStylesString()
        {
            StringBuilder TextStylesBuilder = new StringBuilder();
            TextStylesBuilder.AppendLine("white-space:nowrap;");
            TextStylesBuilder.AppendLine("color:" + FontColor + ";");
            TextStylesBuilder.AppendLine("font-family:'" + FontFace + "';");
            TextStylesBuilder.AppendLine("font-size:" + FontSize + "px;");
            // A level of "3" gives DropShadow(OffX=3,OffY=3,...), a diagonal shadow, while level
            // "0" adds no filter and leaves ShadowColor unused.
            if (ShadowLevel != "0")
                TextStylesBuilder.AppendLine("filter:progid:DXImageTransform.Microsoft.DropShadow(OffX=" + ShadowLevel
                                                                                                          + ",OffY=" + ShadowLevel
                                                                                                          + ",Color=" + ShadowColor + ",Positive='1');");
            return TextStylesBuilder.ToString();
        }

        /// <summary>
        /// ID is not compared, so two styles with different IDs can match.
        /// </summary>
        public Boolean MatchStyles(String fontcolor,
                                   String fontface,
                                   String fontsize,
                                   String shadowlevel,
                                   String shadowcolor)
        {
            if (fontcolor != this.FontColor)
                return false;
            if (fontface != this.FontFace)
                return false;
            if (fontsize != this.FontSize)
                return false;
            if (shadowlevel != this.ShadowLevel)
                return false;
            // The level check above already made both levels equal, so when they are "0" the
            // colour has no effect and any shadowcolor matches.
            if ((this.ShadowLevel != "0") && (shadowcolor != this.ShadowColor))
                return false;
            return true;
        }
    }
}
