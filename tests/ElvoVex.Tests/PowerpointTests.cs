using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using ElvoVex.Powerpoint;
using Microsoft.Office.Interop.PowerPoint;
using Xunit;

namespace ElvoVex.Tests
{
    /// <summary>
    /// POWERPOINT jobs, called as MainWindow.ExecutePowerpointMessage and CheckDisplayZone call them,
    /// on a three-slide 960 x 540 point deck: slide 1 has notes and a red oval, slide 2 a blue
    /// rectangle, slide 3 notes and a red portrait rectangle.
    /// </summary>
    public class PowerpointTests : IDisposable
    {
        const string Ns = "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:p=\"http://schemas.openxmlformats.org/presentationml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"";
        readonly string deck = Path.Combine(Path.GetTempPath(), "deck-" + Guid.NewGuid().ToString("N") + ".pptx");

        public PowerpointTests()
        {
            string[] shapes = { Shape("ellipse", "FF0000", 100, 50, 300, 180), Shape("rect", "0000FF", 100, 100, 400, 200), Shape("rect", "FF0000", 400, 90, 90, 360) };
            string[] notes = { "Welcome", null, "Thanks" };
            string parts = deck + ".parts";
            Add(parts, "_rels/.rels", Rels("ppt/presentation.xml", "officeDocument"));
            Add(parts, "ppt/presentation.xml", $"<p:presentation {Ns}><p:sldIdLst>"
                + string.Concat(Enumerable.Range(1, 3).Select(i => $"<p:sldId id=\"{255 + i}\" r:id=\"rId{i}\"/>"))
                + "</p:sldIdLst><p:sldSz cx=\"12192000\" cy=\"6858000\"/><p:notesSz cx=\"6858000\" cy=\"9144000\"/></p:presentation>");
            Add(parts, "ppt/_rels/presentation.xml.rels", Rels(Enumerable.Range(1, 3).Select(i => $"slides/slide{i}.xml").ToArray(), "slide"));
            for (int i = 1; i <= 3; i++)
            {
                Add(parts, $"ppt/slides/slide{i}.xml", $"<p:sld {Ns}>{Tree(shapes[i - 1])}</p:sld>");
                if (notes[i - 1] == null)
                    continue;
                Add(parts, $"ppt/slides/_rels/slide{i}.xml.rels", Rels($"../notesSlides/notesSlide{i}.xml", "notesSlide"));
                Add(parts, $"ppt/notesSlides/notesSlide{i}.xml", $"<p:notes {Ns}>{Tree(Placeholder("sldImg", null) + Placeholder("body", notes[i - 1]))}</p:notes>");
            }
            ZipFile.CreateFromDirectory(parts, deck);
            Directory.Delete(parts, true);
        }

        public void Dispose()
        {
            PowerpointManager.ClosePresentation();
            File.Delete(deck);
        }

        [Fact]
        public void OpenPresentationGivesFootnotesPrompterTextAndTheFirstZone()
        {
            PowerpointManager.OpenPresentation(deck);

            Assert.True(PowerpointManager.hasPowerpointPrompterText());
            string nl = Environment.NewLine;
            Assert.Equal("[SLIDE 1]" + nl + "Welcome" + nl + "[SLIDE 3]" + nl + "Thanks" + nl, PowerpointManager.getPrompterText());
            Assert.True(PowerpointManager.HasDisplayZone());
            AssertZone(1, "circle", 180, 100, 640, 360);
        }

        [Fact]
        public void SlideNavigationMovesTheShowAndTheDisplayZone()
        {
            PowerpointManager.OpenPresentation(deck);

            PowerpointManager.NextSlide();
            AssertZone(0, "", 0, 0, 0, 0);
            PowerpointManager.NextSlide();
            AssertZone(3, "portrait", 250, 180, 1280, 720);
            PowerpointManager.NextSlide();
            AssertZone(3, "portrait", 250, 180, 1280, 720);
            PowerpointManager.PreviousSlide();
            AssertZone(0, "", 0, 0, 0, 0);
            PowerpointManager.GoToSlide(Convert.ToInt32("1"));
            AssertZone(1, "circle", 180, 100, 640, 360);
            PowerpointManager.GoToSlide(Convert.ToInt32("3"));
            AssertZone(3, "portrait", 250, 180, 1280, 720);
        }

        [Fact]
        public void StopStartAndCloseTheShow()
        {
            PowerpointManager.OpenPresentation(deck);
            PowerpointManager.GoToSlide(3);

            PowerpointManager.StopSlideShow();
            AssertZone(0, "", 0, 0, 0, 0);
            PowerpointManager.StartSlideShow();
            AssertZone(1, "circle", 180, 100, 640, 360);

            // Closing after the show was stopped still closes the presentation.
            PowerpointManager.StopSlideShow();
            PowerpointManager.ClosePresentation();
            Assert.Equal("", PowerpointManager.getPrompterText());
            PowerpointManager.StartSlideShow();
            PowerpointManager.GoToSlide(1);
            AssertZone(0, "", 0, 0, 0, 0);
        }

        [Fact]
        public void AShowThePresenterEndedStillStopsRestartsAndCloses()
        {
            PowerpointManager.OpenPresentation(deck);

            EndShowInPowerPoint();
            PowerpointManager.StopSlideShow();
            PowerpointManager.StartSlideShow();
            AssertZone(1, "circle", 180, 100, 640, 360);

            EndShowInPowerPoint();
            PowerpointManager.ClosePresentation();
            Assert.False(PowerpointManager.isRunning());
        }

        /// <summary>The presenter ends the show in PowerPoint itself, e.g. with Esc.</summary>
        static void EndShowInPowerPoint()
        {
            var presentation = (Presentation)typeof(PowerpointManager).GetField("objPres", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            presentation.SlideShowWindow.View.Exit();
        }

        [Fact]
        public void AMissingFileLeavesNothingOpen()
        {
            PowerpointManager.OpenPresentation(deck);

            PowerpointManager.OpenPresentation(deck + ".missing");

            Assert.False(PowerpointManager.hasPowerpointPrompterText());
            Assert.Equal("", PowerpointManager.getPrompterText());
            PowerpointManager.StartSlideShow();
            PowerpointManager.GoToSlide(1);
            AssertZone(0, "", 0, 0, 0, 0);
        }

        static void AssertZone(int slide, string shape, double left, double top, double width, double height)
        {
            DisplayZone zone = PowerpointManager.GetCurrentDisplayZone();
            Assert.Equal((slide, shape, left, top, width, height), (zone.SlideIndex, zone.Shape, zone.Left, zone.Top, zone.Width, zone.Height));
        }

        static void Add(string parts, string name, string xml)
        {
            string path = Path.Combine(parts, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>" + xml);
        }

        static string Rels(string target, string type) => Rels(new[] { target }, type);

        static string Rels(string[] targets, string type) =>
            "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
            + string.Concat(targets.Select((t, i) => $"<Relationship Id=\"rId{i + 1}\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/{type}\" Target=\"{t}\"/>"))
            + "</Relationships>";

        static string Tree(string shapes) =>
            "<p:cSld><p:spTree><p:nvGrpSpPr><p:cNvPr id=\"1\" name=\"\"/><p:cNvGrpSpPr/><p:nvPr/></p:nvGrpSpPr><p:grpSpPr/>" + shapes + "</p:spTree></p:cSld>";

        static string Shape(string preset, string rgb, int x, int y, int cx, int cy) =>
            $"<p:sp><p:nvSpPr><p:cNvPr id=\"2\" name=\"{preset}\"/><p:cNvSpPr/><p:nvPr/></p:nvSpPr><p:spPr><a:xfrm><a:off x=\"{x * 12700}\" y=\"{y * 12700}\"/>"
            + $"<a:ext cx=\"{cx * 12700}\" cy=\"{cy * 12700}\"/></a:xfrm><a:prstGeom prst=\"{preset}\"><a:avLst/></a:prstGeom><a:solidFill><a:srgbClr val=\"{rgb}\"/></a:solidFill></p:spPr></p:sp>";

        static string Placeholder(string type, string text) =>
            $"<p:sp><p:nvSpPr><p:cNvPr id=\"3\" name=\"{type}\"/><p:cNvSpPr/><p:nvPr><p:ph type=\"{type}\"/></p:nvPr></p:nvSpPr><p:spPr/>"
            + (text == null ? "" : $"<p:txBody><a:bodyPr/><a:p><a:r><a:t>{text}</a:t></a:r></a:p></p:txBody>") + "</p:sp>";
    }
}
