/*
 * Holds two map strings, Map and MapEx, each paired with a wide and a length dimension that
 * default to 100.
 */
namespace lanbevo
{
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Windows;
    using Ionic.Zip;
    using System.Xml.Schema;

    class BcExportTurnsImages
    {
        public string Map;
        public string MapEx;
        public int MapDimWide = 100;
        public int MapDimLength = 100;
        public int MapDimWideEx = 100;
        public int MapDimLengthEx = 100;
    }
}
