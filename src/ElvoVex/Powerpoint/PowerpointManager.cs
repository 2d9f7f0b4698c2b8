/*
 * Drives a single PowerPoint instance through COM and keeps all state in static fields, so only
 * one presentation is handled at a time. OpenPresentation starts PowerPoint, opens the file and
 * optionally runs the slide show. It then builds teleprompter text from the speaker notes and a
 * list of display zones from marked shapes. The slide-show methods navigate the running show, and
 * GetCurrentDisplayZone reports the zone for the slide on screen. Almost every method swallows COM
 * errors, so failures appear as unchanged state, empty strings or default values instead of
 * exceptions.
 */
namespace ElvoVex.Powerpoint
{
    using System;
    using System.Collections.Generic;

    using System.Linq;
    using System.Text;
    using Microsoft.Office.Interop.PowerPoint;

    /// <summary>
    /// An overlay area on one slide, measured in pixels of a 1920-wide frame. Shape is "circle",
    /// "portrait" or "landscape".
    /// </summary>
    public struct DisplayZone
    {
        public DisplayZone(int slideIndex, string shape, double left, double top, double width, double height)
        {
            SlideIndex = slideIndex;
            Shape = shape;
            Left = left;
            Top = top;
            Width = width;
            Height = height;
        }

        public int SlideIndex { get; }

        public string Shape { get; }

        public double Left { get; }


        public double Top { get; }


        public double Width { get; }


        public double Height { get; }
    }

    static class PowerpointManager 
    {
        /// <summary>
        /// Tracks whether this class started a slide show. StartSlideShow and StopSlideShow check
        /// it so they never run or exit the show twice.
        /// </summary>
        static private Boolean isrunning = false;
        static string startargs = "";
        static bool startrequested = false;

        static private Application pptApp=null;

        static Presentation objPres=null;
        static SlideShowSettings objSSS=null;

        static string presentationfile = "";
        static string promptertext = "";
        static string promptertextfilename = "";
        /// <summary>
        /// The last slide index read from the running show, 1-based as in PowerPoint.
        /// </summary>
        static int currentslide = 0;
        static SlideShowWindows slideShowWindow=null;
        /// <summary>
        /// Stays null until the first OpenPresentation, so AddDisplayZone must not run before that
        /// call.
        /// </summary>
        static List<DisplayZone> displayZones= null;

        /// <summary>
        /// Any open instance is closed first, so only one PowerPoint application is held at a time.
        /// Returns false on any error and leaves whatever state was set before the failure.
        /// </summary>
        public static bool OpenPresentation(string presentationurl= @"C:\Users\presenter\Desktop\Velmevex - Video recording modes.pptx", bool startSlideShow= true)
        {

            
            try { 
                // Reset here because LoadFootNotes appends to this text.
                promptertext = "";
                promptertextfilename = "";
                isrunning = false;

                if (pptApp != null) ClosePresentation();

            
                presentationfile = presentationurl;

              

                pptApp = new ApplicationClass();
                pptApp.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                pptApp.WindowState = PpWindowState.ppWindowMinimized;

                // The Open arguments are ReadOnly false, Untitled false and WithWindow true.
                objPres = pptApp.Presentations.Open(presentationurl, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoFalse, Microsoft.Office.Core.MsoTriState.msoTrue);

                // A fresh list keeps zones from an earlier deck from carrying over, and it must
                // exist before DetectDisplayZones adds to it.
                displayZones = new List<DisplayZone>();

                pptApp.WindowState = PpWindowState.ppWindowMinimized;
                if (startSlideShow) StartSlideShow();


                LoadFootNotes();
                DetectDisplayZones();


                return true;
            }catch
            {
                return false;

            }
        }

        /// <summary>
        /// Appends a header for each slide that has notes. For example, slide 3 with the notes
        /// "Intro" adds "[SLIDE 3]", a newline, "Intro" and a newline. Slides without notes add
        /// nothing. Calling this twice without clearing promptertext duplicates the text.
        /// </summary>
        public static void LoadFootNotes() {
            foreach (Slide slide in objPres.Slides)
            {

                string notes = GetSlideNotes(slide);
                if (!notes.Equals(""))
                {
                    promptertext += "[SLIDE " + slide.SlideIndex.ToString() + "]"+Environment.NewLine+notes + Environment.NewLine;
                }


            }
        }

        /// <summary>
        /// Treats every rectangle or oval whose fill value is exactly 255 (pure red in Office's
        /// packed RGB) as a marker: the shape is hidden from the show and becomes a zone. Ovals and
        /// portrait rectangles become a 16:9 zone as tall as the shape and centred on it
        /// horizontally. Landscape rectangles keep their own bounds.
        /// </summary>
        public static void DetectDisplayZones()
        {

            foreach (Slide _slide in objPres.Slides)
            {
                foreach (Shape _shape in _slide.Shapes)
                {
                    if (_shape.AutoShapeType == Microsoft.Office.Core.MsoAutoShapeType.msoShapeRectangle || _shape.AutoShapeType==Microsoft.Office.Core.MsoAutoShapeType.msoShapeOval)
                    {
                        if ((_shape.Fill!=null) && (_shape.Fill.ForeColor!=null) && (_shape.Fill.ForeColor.RGB == 255))
                        {

                            _shape.Visible = Microsoft.Office.Core.MsoTriState.msoFalse;
                            if (_shape.AutoShapeType== Microsoft.Office.Core.MsoAutoShapeType.msoShapeOval)
                            {
                                // Example: an oval 300 wide and 180 high gives a zone 180*16/9 =
                                // 320 wide, and left = (300 - 320)/2 = -10. The zone therefore
                                // starts 10 points left of the shape and is centred on it.
                                double left = (_shape.Width - (_shape.Height * 16f / 9f)) / 2f;

                                AddDisplayZone(_slide.SlideIndex, "circle", _shape.Left + left, _shape.Top, _shape.Height * 16f / 9f, _shape.Height);
                            }
                            else
                            {
                                // A square rectangle has equal width and height, so it takes the
                                // landscape branch.
                                if (_shape.Width < _shape.Height)
                                {
                                    //add portrait display zone.
                                    double left = (_shape.Width - (_shape.Height * 16f / 9f))/2f;

                                    AddDisplayZone(_slide.SlideIndex, "portrait", _shape.Left+ left, _shape.Top, _shape.Height* 16f / 9f, _shape.Height);
                                }
                                else
                                {
                                    AddDisplayZone(_slide.SlideIndex, "landscape", _shape.Left, _shape.Top, _shape.Width, _shape.Height);
                                }
                            }

                        }
                    }
                }
            }
        }

    

        /// <summary>
        /// Walks the notes-page placeholders, which are 1-based. It joins the trimmed text of each
        /// placeholder that has a text frame, with no separator between them. Any COM error yields
        /// "".
        /// </summary>
        public static string GetSlideNotes(Slide slide)
        {
            try {
                string text = "";
                if (slide.HasNotesPage == Microsoft.Office.Core.MsoTriState.msoTrue)
                {
                    var notesSlide = slide.NotesPage;

                    for (int placeholderNumber = 1; placeholderNumber <= notesSlide.Shapes.Placeholders.Count; placeholderNumber++)
                    {

                        if (slide.NotesPage.Shapes.Placeholders[placeholderNumber].HasTextFrame == Microsoft.Office.Core.MsoTriState.msoTrue)
                        {
                            text += slide.NotesPage.Shapes.Placeholders[placeholderNumber].TextFrame.TextRange.Text.Trim();
                        }
                    }

                }

                return text;
            }
                catch { return ""; }
            
        }

        /// <summary>
        /// Exits the show, closes the presentation, then quits PowerPoint. A show that has already
        /// ended, whose Exit throws, is passed over; any other exception ends the method silently.
        /// </summary>
        public static void ClosePresentation()
        {
            try { 
                promptertext = "";
                promptertextfilename = "";
                if (objPres != null)
                {
                    if (isrunning)
                    {
                        try { objPres.SlideShowWindow.View.Exit(); } catch { }
                    }

                    objPres.Close();
                    objPres = null; 
                }

            
                if (pptApp != null)
                {
                    pptApp.Quit();
                    pptApp = null;  
                }


                isrunning = false;
            }catch { }
        }

        public static void StartSlideShow()
        {
            try { 
                if (objPres != null)
                {
                    if (!isrunning)
                    {
                        objSSS = objPres.SlideShowSettings;
                        // Presenter view is turned off before Run, so the show runs without the
                        // presenter console.
                        objSSS.ShowPresenterView = Microsoft.Office.Core.MsoTriState.msoFalse;
                        objSSS.Run();
                        isrunning = true;
                    }
                }
            }catch { }
        }
        public static void StopSlideShow()
        {
            try {
                if (objPres != null)
                {
                    if (isrunning)
                    {
                        // Cleared first, so a show that has already ended can be started again.
                        isrunning = false;
                        objPres.SlideShowWindow.View.Exit();
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Reads the on-screen index first and calls Next only when it is below the slide count.
        /// For example, on slide 10 of 10 nothing happens.
        /// </summary>
        public static void NextSlide()
        {
            try { 
                if (objPres != null)
                {

                    currentslide = objPres.SlideShowWindow.View.Slide.SlideIndex;
                    if (currentslide < (objPres.Slides.Count))
                    {

                        objPres.SlideShowWindow.View.Next();

                    }
                }
            }catch (Exception ex)
            {

            }
        }

        public static void GoToSlide(int slidenum)
        {
            try { 
                if (objPres != null)
                {
                    // ResetSlide is msoTrue, so the target slide starts again from its first
                    // animation step.
                    objPres.SlideShowWindow.View.GotoSlide(slidenum, Microsoft.Office.Core.MsoTriState.msoTrue) ;
                }
            }catch { }
        }

        public static void PreviousSlide()
        {
            try { 
                if (objPres != null)
                {
                    objPres.SlideShowWindow.View.Previous();
                }
            }catch (Exception ex) { 

            }
        }

        /// <summary>
        /// Copies the index of the slide now showing into currentslide. Errors, such as no show
        /// running, leave it unchanged.
        /// </summary>
        public static void checkSlideChange()
        {
            try { 
            int sl = objPres.SlideShowWindow.View.Slide.SlideIndex;
            if (sl != currentslide)
            {
                currentslide = sl;
            }
            }
            catch { 
            }

        }
        public static Boolean isRunning()
        {
            return isrunning;
        }

        /// <summary>
        /// Returns true once any file has been passed to OpenPresentation.
        /// </summary>
        public static Boolean hasPowerpointPresentation()
        {
            if (presentationfile.Equals("")) return false;
            return true;
        }

        public static Boolean hasPowerpointPrompterText()
        {
            if (promptertext.Equals("")) return false;
            return true;
        }

        public static string getPrompterTextFilename()
        {
           
            return promptertextfilename;
        }

        public static string getPrompterText()
        {
            return promptertext;
        }

        /// <summary>
        /// Also derives the prompter file name from the presentation path, e.g.
        /// "C:\decks\Intro.pptx" gives "Intro.rtf". Only ".pptx" is replaced. If the path has no
        /// backslash after its first character, the previous name is kept.
        /// </summary>
        public static void setPrompterText(string _promptertext)
        {
            promptertext = _promptertext;

            try { 
                int slashindex =presentationfile.LastIndexOf("\\");
                if (slashindex > 0)
                {
                    promptertextfilename = presentationfile.Substring(slashindex + 1);
                    promptertextfilename = promptertextfilename.Replace(".pptx", ".rtf");

                  
                }
            }catch { }
        }

        static private string ConvertString2RTF(string input)
        {
            // First create the Builder.
            StringBuilder fooOut = new StringBuilder(input);

            // Replace special characters first.

            fooOut.Replace(@"\", @"\\");
            fooOut.Replace(@"{", @"\{");
            fooOut.Replace(@"}", @"\}");
            // Build the Return String.

            StringBuilder result = new StringBuilder();

            string fooString = fooOut.ToString();

            for (int counter = 0; counter < fooString.Length; counter++)
            {
                char ch = fooString[counter];
                if (ch <= 0x7f)
                    result.Append(ch);
                else
                    result.Append("\\u" + Convert.ToUInt32(ch) + "?");

            }
            return result.ToString();
        }

        public static void sendKey(string key)
        {
            
        }
        /// <summary>
        /// Brings the slide show window to the front. Without an open presentation or a running
        /// show it does nothing.
        /// </summary>
        public static void setFocus()
        {
            try { 
                if (objPres != null)
                {
                    objPres.SlideShowWindow.Activate();
                }
            }
            catch{  }
        }
        /// <summary>
        /// The fallback sizes apply only when no presentation is open.
        /// </summary>
        private static double GetSlideWidth()
        {
            if (objPres != null)
                return objPres.PageSetup.SlideWidth;
            return 960.0;
        }

        private static double GetSlideHeight()
        {
            if (objPres != null)
                return objPres.PageSetup.SlideHeight;
            return 540;
        }


        /// <summary>
        /// Scales slide points to a frame 1920 pixels wide. On a 960-point slide the ratio is 2, so
        /// a zone at left 100 with width 320 becomes left 200 with width 640. It needs an open
        /// presentation and the list created by OpenPresentation.
        /// </summary>
        public static void AddDisplayZone(int slideIndex, string shape, double left, double top, double width, double height)
        {
            double ratio = 1920f / objPres.PageSetup.SlideWidth;
            DisplayZone zone = new DisplayZone(slideIndex, shape, left*ratio, top*ratio, width*ratio, height*ratio);
            displayZones.Add(zone);
        }

        public static void ClearDisplayZone()
        {
            if (displayZones!= null) 
                displayZones.Clear();
        }
        public static Boolean HasDisplayZone()
        {
            if (displayZones != null)
            {
                if (displayZones.Count > 0) return true;

            }
            return false;
        }

        /// <summary>
        /// Returns the first zone whose slide index matches the slide now showing. With no match,
        /// no show or an error it returns a zone with SlideIndex 0 and an empty Shape. Callers can
        /// test for that, since PowerPoint slide indices start at 1.
        /// </summary>
        public static DisplayZone GetCurrentDisplayZone()
        {
            try { 
                if (displayZones != null)
                {

                    foreach (DisplayZone zone in displayZones)
                    {
                        if ((objPres != null) && (objPres.SlideShowWindow!=null))
                        {
                            if (zone.SlideIndex == objPres.SlideShowWindow.View.Slide.SlideIndex) return zone;
                        }
                    }
                }
            }catch { }
            return new DisplayZone(0, "", 0, 0, 0, 0);
        }
    }
}
