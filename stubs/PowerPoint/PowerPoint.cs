// Stand-in for Microsoft.Office.Interop.PowerPoint and the PowerPoint program behind it, with only
// the members PowerpointManager calls. Opening a presentation reads the .pptx itself (a zip of XML):
// the slide size, the slides in order, each slide's shapes (preset geometry, position, size in
// points, solid RGB fill as Office's packed RGB) and the text of each slide's notes placeholders.
// A running slide show keeps which slide is on screen. Collections are 1-based as in COM.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.PowerPoint
{
    public enum PpWindowState
    {
        ppWindowMinimized = 2,
    }

    public class Application
    {
        public MsoTriState Visible { get; set; }

        public PpWindowState WindowState { get; set; }

        public Presentations Presentations { get; } = new Presentations();

        public void Quit()
        {
            foreach (Presentation presentation in Presentations.OpenList.ToList())
                presentation.Close();
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Presentations
    {
        internal readonly List<Presentation> OpenList = new List<Presentation>();

        public Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow)
        {
            var presentation = new Presentation(this, FileName);
            OpenList.Add(presentation);
            return presentation;
        }
    }

    public class Presentation
    {
        static readonly XNamespace P = "http://schemas.openxmlformats.org/presentationml/2006/main";
        static readonly XNamespace A = "http://schemas.openxmlformats.org/drawingml/2006/main";
        static readonly XNamespace R = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        static readonly XNamespace Rel = "http://schemas.openxmlformats.org/package/2006/relationships";
        const float EmuPerPoint = 12700f;

        readonly Presentations owner;
        SlideShowWindow show;

        internal Presentation(Presentations owner, string fileName)
        {
            this.owner = owner;
            using (ZipArchive zip = ZipFile.OpenRead(fileName))
            {
                string main = Relations(zip, "").First(r => r.Type.EndsWith("/officeDocument")).Target;
                XElement root = Part(zip, main);
                XElement size = root.Element(P + "sldSz");
                PageSetup = new PageSetup { SlideWidth = Points(size, "cx"), SlideHeight = Points(size, "cy") };
                var rels = Relations(zip, main).ToDictionary(r => r.Id, r => r.Target);
                var slides = new List<Slide>();
                foreach (XElement id in root.Element(P + "sldIdLst")?.Elements(P + "sldId") ?? Enumerable.Empty<XElement>())
                {
                    string slidePart = rels[(string)id.Attribute(R + "id")];
                    string notesPart = Relations(zip, slidePart).FirstOrDefault(r => r.Type.EndsWith("/notesSlide")).Target;
                    slides.Add(new Slide(slides.Count + 1, ReadShapes(Part(zip, slidePart)), notesPart == null ? null : ReadShapes(Part(zip, notesPart))));
                }
                Slides = new Slides(slides);
            }
        }

        public Slides Slides { get; }

        public PageSetup PageSetup { get; }

        public SlideShowSettings SlideShowSettings => new SlideShowSettings(this);

        public SlideShowWindow SlideShowWindow => show ?? throw new InvalidOperationException("No slide show is running.");

        internal SlideShowWindow Show { get => show; set => show = value; }

        public void Close()
        {
            show = null;
            owner.OpenList.Remove(this);
        }

        static float Points(XElement element, string name)
        {
            return (long?)element?.Attribute(name) / EmuPerPoint ?? 0f;
        }

        static XElement Part(ZipArchive zip, string name)
        {
            ZipArchiveEntry entry = zip.GetEntry(name) ?? throw new FileNotFoundException("Part not found in the presentation", name);
            using (Stream stream = entry.Open())
                return XDocument.Load(stream).Root;
        }

        /// <summary>The relationships of a part ("" for the package), targets resolved to part names.</summary>
        static IEnumerable<(string Id, string Type, string Target)> Relations(ZipArchive zip, string part)
        {
            string folder = part.Contains("/") ? part.Substring(0, part.LastIndexOf('/') + 1) : "";
            string relsName = folder + "_rels/" + part.Substring(folder.Length) + ".rels";
            if (zip.GetEntry(relsName) == null)
                return Enumerable.Empty<(string, string, string)>();
            var baseUri = new Uri("pkg:///" + part);
            return Part(zip, relsName).Elements(Rel + "Relationship").Select(r => ((string)r.Attribute("Id"), (string)r.Attribute("Type"),
                Uri.UnescapeDataString(new Uri(baseUri, (string)r.Attribute("Target")).AbsolutePath.TrimStart('/'))));
        }

        static List<Shape> ReadShapes(XElement slide)
        {
            var shapes = new List<Shape>();
            foreach (XElement sp in slide.Element(P + "cSld").Element(P + "spTree").Elements(P + "sp"))
            {
                XElement spPr = sp.Element(P + "spPr");
                XElement xfrm = spPr?.Element(A + "xfrm");
                string preset = (string)spPr?.Element(A + "prstGeom")?.Attribute("prst");
                string rgb = (string)spPr?.Element(A + "solidFill")?.Element(A + "srgbClr")?.Attribute("val");
                XElement nvPr = sp.Element(P + "nvSpPr");
                XElement body = sp.Element(P + "txBody");
                shapes.Add(new Shape
                {
                    AutoShapeType = preset == "rect" ? MsoAutoShapeType.msoShapeRectangle : preset == "ellipse" ? MsoAutoShapeType.msoShapeOval : MsoAutoShapeType.msoShapeNotPrimitive,
                    Left = Points(xfrm?.Element(A + "off"), "x"),
                    Top = Points(xfrm?.Element(A + "off"), "y"),
                    Width = Points(xfrm?.Element(A + "ext"), "cx"),
                    Height = Points(xfrm?.Element(A + "ext"), "cy"),
                    Fill = new FillFormat { ForeColor = rgb == null ? null : new ColorFormat { RGB = Convert.ToInt32(rgb.Substring(0, 2), 16) + Convert.ToInt32(rgb.Substring(2, 2), 16) * 256 + Convert.ToInt32(rgb.Substring(4, 2), 16) * 65536 } },
                    Visible = (bool?)nvPr?.Element(P + "cNvPr")?.Attribute("hidden") == true ? MsoTriState.msoFalse : MsoTriState.msoTrue,
                    IsPlaceholder = nvPr?.Element(P + "nvPr")?.Element(P + "ph") != null,
                    HasTextFrame = body != null ? MsoTriState.msoTrue : MsoTriState.msoFalse,
                    TextFrame = body == null ? null : new TextFrame { TextRange = new TextRange { Text = string.Join("\r", body.Elements(A + "p").Select(p => string.Concat(p.Descendants(A + "t").Select(t => t.Value)))) } },
                });
            }
            return shapes;
        }
    }

    public class PageSetup
    {
        public float SlideWidth { get; set; }

        public float SlideHeight { get; set; }
    }

    public class Slides : IEnumerable
    {
        readonly List<Slide> slides;

        internal Slides(List<Slide> slides)
        {
            this.slides = slides;
        }

        public int Count => slides.Count;

        public Slide this[int index] => slides[index - 1];

        public IEnumerator GetEnumerator() => slides.GetEnumerator();
    }

    public class Slide
    {
        internal Slide(int index, List<Shape> shapes, List<Shape> notes)
        {
            SlideIndex = index;
            Shapes = new Shapes(shapes);
            HasNotesPage = notes != null ? MsoTriState.msoTrue : MsoTriState.msoFalse;
            NotesPage = notes == null ? null : new SlideRange { Shapes = new Shapes(notes) };
        }

        public int SlideIndex { get; }

        public Shapes Shapes { get; }

        public MsoTriState HasNotesPage { get; }

        public SlideRange NotesPage { get; }
    }

    /// <summary>A slide's notes page.</summary>
    public class SlideRange
    {
        public Shapes Shapes { get; internal set; }
    }

    public class Shapes : IEnumerable
    {
        readonly List<Shape> shapes;

        internal Shapes(List<Shape> shapes)
        {
            this.shapes = shapes;
            Placeholders = new Placeholders(shapes.Where(s => s.IsPlaceholder).ToList());
        }

        public Placeholders Placeholders { get; }

        public IEnumerator GetEnumerator() => shapes.GetEnumerator();
    }

    public class Placeholders
    {
        readonly List<Shape> shapes;

        internal Placeholders(List<Shape> shapes)
        {
            this.shapes = shapes;
        }

        public int Count => shapes.Count;

        public Shape this[int index] => shapes[index - 1];
    }

    public class Shape
    {
        public MsoAutoShapeType AutoShapeType { get; internal set; }

        public FillFormat Fill { get; internal set; }

        public MsoTriState Visible { get; set; }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Width { get; set; }

        public float Height { get; set; }

        public MsoTriState HasTextFrame { get; internal set; }

        public TextFrame TextFrame { get; internal set; }

        internal bool IsPlaceholder { get; set; }
    }

    public class FillFormat
    {
        /// <summary>Null when the shape has no solid RGB fill of its own.</summary>
        public ColorFormat ForeColor { get; internal set; }
    }

    public class ColorFormat
    {
        /// <summary>Packed as red + green * 256 + blue * 65536.</summary>
        public int RGB { get; set; }
    }

    public class TextFrame
    {
        public TextRange TextRange { get; internal set; }
    }

    public class TextRange
    {
        /// <summary>Paragraphs are separated by "\r", as in PowerPoint.</summary>
        public string Text { get; internal set; }
    }

    public class SlideShowSettings
    {
        readonly Presentation presentation;

        internal SlideShowSettings(Presentation presentation)
        {
            this.presentation = presentation;
        }

        public MsoTriState ShowPresenterView { get; set; }

        /// <summary>Starts the show on the first slide.</summary>
        public SlideShowWindow Run()
        {
            presentation.Show = new SlideShowWindow(presentation);
            return presentation.Show;
        }
    }

    public class SlideShowWindow
    {
        internal SlideShowWindow(Presentation presentation)
        {
            View = new SlideShowView(presentation);
        }

        public SlideShowView View { get; }

        public void Activate()
        {
        }
    }

    public class SlideShowView
    {
        readonly Presentation presentation;
        int position = 1;

        internal SlideShowView(Presentation presentation)
        {
            this.presentation = presentation;
        }

        public Slide Slide => presentation.Slides[position];

        /// <summary>Past the last slide the show ends.</summary>
        public void Next()
        {
            if (position < presentation.Slides.Count)
                position++;
            else
                Exit();
        }

        public void Previous()
        {
            if (position > 1)
                position--;
        }

        public void GotoSlide(int Index, MsoTriState ResetSlide)
        {
            if (Index < 1 || Index > presentation.Slides.Count)
                throw new ArgumentOutOfRangeException(nameof(Index), "Value out of range.");
            position = Index;
        }

        public void Exit()
        {
            if (presentation.Show?.View == this)
                presentation.Show = null;
        }
    }

    /// <summary>Declared by PowerpointManager's fields only.</summary>
    public class SlideShowWindows
    {
    }
}
