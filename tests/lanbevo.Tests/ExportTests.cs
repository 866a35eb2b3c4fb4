/*
 * Two checks behind the HTML export: XMLUtil writes element text escaped and reads it back as
 * typed, and BcPathManager.ListFilesInLocations, when it searches subfolders, returns paths
 * relative to the folder searched.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using Xunit;

namespace lanbevo.Tests
{
    public class ExportTests
    {
        [Fact]
        public void HtmlExportHeadingsShowTheTextAsTyped()
        {
            // as BcGameExporter's title and headings for a game titled so
            XElement head = new XElement("head");
            XMLUtil.AddElementTextValue(head, "title", "Smith & Jones <1815>");

            // The ampersand and angle brackets come out as entities in the XML, but
            // getElementTextValue returns the raw text.
            Assert.Equal("<head><title>Smith &amp; Jones &lt;1815&gt;</title></head>", head.ToString(SaveOptions.DisableFormatting));
            Assert.Equal("Smith & Jones <1815>", XMLUtil.getElementTextValue(head, "title"));
        }

        [Fact]
        public void FilesInSubfoldersAreListedRelativeToTheFolderSearched()
        {
            string dir = Path.Combine(TestHome.Root, "listing");
            Directory.CreateDirectory(Path.Combine(dir, "dark"));
            File.WriteAllText(Path.Combine(dir, "plain.css"), "");
            File.WriteAllText(Path.Combine(dir, "dark", "night.css"), "");

            List<string> files = BcPathManager.ListFilesInLocations(dir, true, ".css", true);
            files.Sort();
            // Sorting makes the order fixed; the nested file comes back as dark and night.css
            // joined with the platform's separator.
            Assert.Equal(new[] { Path.Combine("dark", "night.css"), "plain.css" }, files);
        }
    }
}
