/*
 * Writes a static HTML benchmark report from a BenchmarkData object: one index page plus one page
 * per episode. RenderBenchmarkData is the only public entry. For each file it opens a writer
 * through CreateHTMLWriter, which writes the shared head with styles and the expand/collapse
 * script and leaves the body open; it then fills the page and ends it with CloseHTMLWriter. The
 * index holds device details, a linked table of contents and a performance overview of relative
 * bars. Each episode page nests chapter and scene containers with screenshots, statistics, memory
 * and mesh tables, and warning and error lists. Everything goes through HtmlTextWriter's tag
 * stack, so every RenderBeginTag needs a matching RenderEndTag, and attributes are queued before
 * the tag they belong to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.UI;

namespace GalsaNia.UnityPlugins.Game.DebugView.Benchmark
{
    /// <summary>
    /// Holds no fields; every method takes the writer it works on, so one instance can render any
    /// number of reports.
    /// </summary>
    public class BenchmarkHtmlRenderer
    {
        /// <summary>
        /// Call this function new for every file that has to be generated, because the HtmlTextWriter object can be used once per document
        /// </summary>
        private HtmlTextWriter CreateHTMLWriter(string path, string filename)
        {
            // The file name is the given name plus .html. RenderBenchmarkData passes "index" for
            // the overview and each Episode.Id for episode pages, so a repeated id makes the later
            // page replace the earlier one.
            string filePath = System.IO.Path.Combine(path, filename + ".html");
            // FileMode.Create truncates an existing file of the same name, so rendering into the
            // same folder again replaces the old pages. The stream belongs to the returned writer
            // and is released through CloseHTMLWriter.
            System.IO.FileStream fs = new System.IO.FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite);
            HtmlTextWriter htmlWriter = new HtmlTextWriter(new System.IO.StreamWriter(fs));

            // Fixed heading text, written both into the title element and into the visible H1 at
            // the top of every page.
            string headerText = "Book of Unwritten Tales 2 - Tests & Benchmarks";

            // Html is opened here and left open, as is Body below. The caller writes the page
            // content inside them and CloseHTMLWriter ends both, so exactly these two tags are on
            // the stack when content rendering starts.
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Html);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Head);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Title);
                    htmlWriter.Write(headerText);
                htmlWriter.RenderEndTag();

                // HtmlTextWriter queues attributes and attaches them to the next RenderBeginTag,
                // so the type attribute must be added before the style tag opens.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "text/css");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Style);
                    // Style sheet for the classes the renderer emits. Elements marked collapsable
                    // start hidden inside lists and tabledata tables, as do collapse buttons; the
                    // script below toggles them. The data-bar rules stack the colored bar over the
                    // base text for RenderRelativeBar. The screenshot container floats left beside
                    // the statistics until the clear-container div ends the float.
                    htmlWriter.Write("html { font-family:sans-serif; background-color:#ffffff; } \n" +
                                        ".contents-episode { font-weight: bold; font-size: medium; } \n" +
                                        ".contents-chapter { font-weight: normal; font-size: medium; } \n" +
                                        ".contents-scene { font-weight: normal; font-size: small; } \n" +
                                        ".tabledata { font-weight: normal; font-size: small; border-spacing:2px; } \n" +
                                        ".tabledata th, .meshdata td { padding:3px; } \n" +
                                        ".tabledata th { background-color:#666666; color:#ffffff; } \n" +
                                        ".tabledata td { background-color:#cccccc; color:#000000; position:relative; white-space:nowrap; } \n" +
                                        ".tabledata .negative { background-color:#990000; color:#ffffff; } \n" +
                                        ".tabledata .warning { background-color:#ffff80; color:#808000; } \n" +
                                        ".tabledata .positive { background-color:#009900; color:#ffffff; } \n" +
                                        ".data-bar-container { width:100%; position:relative; top:-8px; } \n" +
                                        ".data-bar { overflow:hidden; position:absolute; text-overflow:clip; white-space:nowrap; } \n" +
                                        ".data-bar-base { position:absolute; } \n" +
                                        ".tabledata .collapsable { display:none; } \n" +
                                        "ul .collapsable { display:none; } \n" +
                                        ".expand-button { font-size: small; } \n" +
                                        ".collapse-button { font-size: small; display:none } \n" +
                                        ".chapter-container { background-color:#cccccc; padding:2px 20px; margin:40px 20px;} \n" +
                                        ".scene-container { background-color:#ffffff; padding:2px 20px; margin:40px 20px;} \n" +
                                        ".screenshot-container { float: left; width:500px; } \n" +
                                        ".screenshot-container ul { padding-left:0px; } \n" +
                                        ".screenshot-container li { list-style-type:none; } \n" +
                                        ".screenshot-container img { display:block; margin:4px; max-width:450px; } \n" +
                                        ".statistics-container { overflow:hidden; } \n" +
                                        ".clear-container { clear:both; } \n" +
                                        ".output-list { padding-left:0px; } \n" +
                                        ".output-list li { font-size:small; padding:3px; margin:3px; list-style-type:none; } \n" +
                                        ".data-header { background-color: #d8d8d8; } \n" +
                                        ".list-small-nondescript { font-size: small; list-style-type:none; padding-left:0px; margin-bottom: 0px;} \n" +
                                        ".warning-list li { background-color:#ffff80; color:#808000; } \n" +
                                        ".error-list li { background-color:#ff8080; color:#800000; }");
                    htmlWriter.RenderEndTag();

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Type, "text/javascript");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Script);
                    // expand shows every collapsable descendant of the element with the given id
                    // using displayMode, hides the clicked link and shows the matching collapse
                    // link inline. Callers pass "block" for list items and "table-row" for table
                    // rows, so the revealed elements keep their proper layout.
                    htmlWriter.Write("function expand(element, origin, collapse, displayMode){" +
                                        "var elements = document.getElementById(element).getElementsByClassName('collapsable');" +
                                        "for(var i = 0; i < elements.length; i++){" +
                                            "elements[i].style.display = displayMode;" +
                                        "}" +
                                        "origin.style.display='none';" +
                                        "document.getElementById(collapse).style.display='inline';}");
                    // collapse hides those descendants again, hides its own link and brings back
                    // the expand link, so the two links alternate.
                    htmlWriter.Write("function collapse(element, origin, expand){" +
                                        "var elements = document.getElementById(element).getElementsByClassName('collapsable');" +
                                        "for(var i = 0; i < elements.length; i++){" +
                                            "elements[i].style.display = 'none';" +
                                        "}" +
                                        "origin.style.display='none';" +
                                        "document.getElementById(expand).style.display='inline';}");
                    htmlWriter.RenderEndTag();
            // Ends Head; Body is opened next and stays open for the caller.
            htmlWriter.RenderEndTag();
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Body);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H1);
                htmlWriter.Write(headerText);
            // Writes the close H1 tag

            htmlWriter.RenderEndTag();

            // Returned with Html and Body still open. The caller must finish with CloseHTMLWriter,
            // which ends exactly these two tags.
            return htmlWriter;
        }

        /// <summary>
        /// Closes the html tags for the given writer and closes the underlying stream
        /// </summary>
        private void CloseHTMLWriter(HtmlTextWriter htmlWriter)
        {
            htmlWriter.RenderEndTag(); // End Body
            htmlWriter.RenderEndTag(); // End Html
            // Closing the writer also closes the StreamWriter and FileStream it wraps, which
            // flushes the buffered page to disk.
            htmlWriter.Close();
        }

        /// <summary>
        /// Writes the given BenchmarkData to the html file
        /// </summary>
        public void RenderBenchmarkData(BenchmarkData data, string path)
        {
            // The index page is written completely and closed before any episode page is opened,
            // because each writer is bound to its own file.
            HtmlTextWriter htmlWriter = CreateHTMLWriter(path, "index");

            // The start time is formatted with the current culture, so its text depends on the
            // locale of the machine running the benchmark.
            htmlWriter.Write("Benchmark performed on " + data.TimeStampStart.ToString(System.Globalization.CultureInfo.CurrentCulture));

            // Device table: each row pairs a bold label cell with a value cell built by string
            // concatenation. The table has no class, so the tabledata styles do not apply to it.
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Table);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Strong);
                    htmlWriter.Write("Device");
                    htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                htmlWriter.Write(data.DeviceType.ToString() + ", " + data.DeviceModel + ", " + data.DeviceName + "(" + data.DeviceUniqueIdentifier + ")");
                htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Strong);
                    htmlWriter.Write("Graphics Device");
                    htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                // Memory is labelled MB and fill rate mp/s exactly as the values arrive; no unit
                // conversion happens here.
                htmlWriter.Write(data.GraphicsDeviceVendor + "(" + data.GraphicsDeviceVendorID + ") " + data.GraphicsDeviceName + "(" + data.GraphicsDeviceID + "), Memory: " + data.GraphicsMemorySize + "MB, Fillrate: " + data.GraphicsPixelFillrate + "mp/s");
                htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Strong);
                    htmlWriter.Write("Graphics API");
                    htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                htmlWriter.Write(data.GraphicsDeviceVersion + ", Shader Level " + data.GraphicsShaderLevel);
                htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Strong);
                    htmlWriter.Write("Prozessor");
                    htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                htmlWriter.Write(data.ProcessorType + "(" + data.ProcessorCount + " Cores)");
                htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Strong);
                    htmlWriter.Write("Memory");
                    htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                htmlWriter.Write(data.SystemMemorySize + "MB");
                htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Strong);
                    htmlWriter.Write("Operating System");
                    htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                htmlWriter.Write(data.OperatingSystem);
                htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            // Ends the device table; the body is still open for the contents and overview.
            htmlWriter.RenderEndTag();

            // The contents list comes before the overview. Its Contents header anchor is the
            // target of every Back to Contents link on the episode pages.
            RenderContents(htmlWriter, data);

            // RenderHeader also creates a named anchor called Performance Overview for this
            // heading.
            RenderHeader(htmlWriter, "Performance Overview", 2);

            RenderPerformanceOverview(htmlWriter, data);

            CloseHTMLWriter(htmlWriter);

            // One page per episode, each with a fresh writer, written to the same folder so the
            // relative links between index and episode pages resolve.
            foreach (var episodeBenchmark in data.EpisodeBenchmarks)
            {
                htmlWriter = CreateHTMLWriter(path, episodeBenchmark.Episode.Id);
                // Settings are passed down to every scene, where they decide whether screenshots
                // and mesh tables are rendered and where the memory log link points.
                RenderEpisodeBenchmark(htmlWriter, episodeBenchmark, path, data.Settings);
                CloseHTMLWriter(htmlWriter);
            }
        }

        /// <summary>
        /// Builds one table over every scene of every chapter of every episode. Each scene gets a
        /// linked header row, a loading time bar, a total memory bar and one FPS bar per
        /// screenshot. Bars are scaled against the maxima from GetMaxPerformanceData, so the scene
        /// with the largest value fills its bar. For example, a 3 second load against a 12 second
        /// maximum gives 25 percent.
        /// </summary>
        private void RenderPerformanceOverview(HtmlTextWriter htmlWriter, BenchmarkData data)
        {
            // Maximum loading time, total memory and FPS over the whole benchmark, read once and
            // reused as the denominator for every row.
            var maxData = data.GetMaxPerformanceData();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "tabledata");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Table);

            foreach (var episodeBenchmark in data.EpisodeBenchmarks)
            {
                foreach (var chapterBenchmark in episodeBenchmark.ChapterBenchmarks)
                {
                    foreach (var sceneMetadata in chapterBenchmark.SceneBenchmarks)
                    {
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

                            // The header cell spans both columns, the label column and the bar
                            // column.
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Colspan, "2");
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "data-header");
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                                // Links to the scene header on the episode page, whose anchor
                                // RenderHeader names after the scene name.
                                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, episodeBenchmark.Episode.Id + ".html#" + sceneMetadata.SceneName);
                                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "contents-scene");
                                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                                htmlWriter.Write(sceneMetadata.SceneName);
                                htmlWriter.RenderEndTag();
                            htmlWriter.RenderEndTag();

                        htmlWriter.RenderEndTag();

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                            htmlWriter.Write("Loading Time");
                            htmlWriter.RenderEndTag();

                            // TotalSeconds is a double, so the ratio keeps its fraction until
                            // Math.Round; 4.5 of 9 seconds gives 50.
                            RenderRelativeBar(htmlWriter, sceneMetadata.LoadingTime.TotalSeconds + " Seconds", (int)Math.Round(sceneMetadata.LoadingTime.TotalSeconds / maxData.LoadingTime.TotalSeconds * 100), "#66cccc");

                        htmlWriter.RenderEndTag();

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                            htmlWriter.Write("Total Memory");
                            htmlWriter.RenderEndTag();

                            // Both memory values are cast to double before dividing, so the share
                            // is not cut off by integer division; 300 of 1200 gives 25.
                            RenderRelativeBar(htmlWriter, sceneMetadata.MemoryData.GetTotalMemString(), (int)Math.Round((double)sceneMetadata.MemoryData.TotalMem / (double)maxData.TotalMemory * 100), "#6666CC");

                        htmlWriter.RenderEndTag();

                        foreach (var ss in sceneMetadata.Screenshots)
                        {
                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

                                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                                htmlWriter.Write(ss.ShotName + ", " + ss.QualityLevel.ToString());
                                htmlWriter.RenderEndTag();

                                // FPS coloring: at most 15 picks the low color, above 15 up to 25
                                // the middle color, and anything above 25 keeps the default. An
                                // FPS of 20 takes the middle color. RenderSceneBenchmark uses the
                                // same thresholds.
                                string color = "#00cc00";
                                if (ss.FPS <= 15)
                                {
                                    color = "#cc0000";
                                }
                                else if (ss.FPS <= 25)
                                {
                                    color = "#cccc00";
                                }
                                // FPS bars are scaled against the highest FPS of any screenshot,
                                // so 30 against a maximum of 60 draws a half-width bar.
                                RenderRelativeBar(htmlWriter, ss.FPS.ToString(), (int)Math.Round((double)ss.FPS / (double)maxData.FPS * 100), color);

                            htmlWriter.RenderEndTag();
                        }
                    }
                }
            }

            // Ends the tabledata table opened before the loops.
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Writes one table cell holding two overlapping divs: a base div with the plain text, and
        /// an absolutely positioned colored div of the given percent width with the same text. The
        /// colored div clips its overflow, so its white text shows only as far as the bar reaches
        /// and the base text stays visible beyond it. The percent value goes into the style
        /// unchanged.
        /// </summary>
        private void RenderRelativeBar(HtmlTextWriter htmlWriter, string text, int percent, string color)
        {
            // The cell takes width 100% so the bar column stretches over whatever space the label
            // column leaves.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "width:100%");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "data-bar-container");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "data-bar-base");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlWriter.Write(text);
                    htmlWriter.RenderEndTag();

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "data-bar");
                    // The width is a percentage of the container; with percent 25 the style ends
                    // in width:25%.
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "background-color:" + color + "; color:white; width:" + percent + "%");
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
                    htmlWriter.Write(text);
                    htmlWriter.RenderEndTag();

                htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Maps levels 1 to 4 to H1 to H4; any other level, such as 0 or 7, falls back to H5. The
        /// text is also written as the name of an inner anchor. This is how links ending in
        /// #SceneName, #ChapterName, #EpisodeId and #Contents find their target.
        /// </summary>
        private void RenderHeader(HtmlTextWriter htmlWriter, string text, int level)
        {
            HtmlTextWriterTag headerTermToUse;
            switch (level)
            {
                case 1:
                    headerTermToUse = HtmlTextWriterTag.H1;
                    break;
                case 2:
                    headerTermToUse = HtmlTextWriterTag.H2;
                    break;
                case 3:
                    headerTermToUse = HtmlTextWriterTag.H3;
                    break;
                case 4:
                    headerTermToUse = HtmlTextWriterTag.H4;
                    break;
                default:
                    headerTermToUse = HtmlTextWriterTag.H5;
                    break;
            }

            htmlWriter.RenderBeginTag(headerTermToUse);
                // Added after the header tag opens so the name attribute lands on the anchor
                // rather than on the header element.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Name, text);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(text);
                htmlWriter.RenderEndTag();

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Writes a three-level nested list: episodes, then their chapters, then their scenes. Each
        /// entry links into the episode page at the anchor named after the episode id, chapter name
        /// or scene name. These anchors match the headers written by RenderEpisodeBenchmark,
        /// RenderChapterBenchmark and RenderSceneBenchmark.
        /// </summary>
        private void RenderContents(HtmlTextWriter htmlWriter, BenchmarkData data)
        {
            // Produces the Contents anchor used by the Back to Contents links on episode pages.
            RenderHeader(htmlWriter, "Contents", 2);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (var episode in data.EpisodeBenchmarks)
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, episode.Episode.Id + ".html#" + episode.Episode.Id);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "contents-episode");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                htmlWriter.Write(episode.Episode.Id);
                htmlWriter.RenderEndTag();
                
                    // The chapter list sits inside the episode li, which stays open until after
                    // this list ends.
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                    foreach (var chapter in episode.ChapterBenchmarks)
                    {
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, episode.Episode.Id + ".html#" + chapter.Chapter.ChapterName);
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "contents-chapter");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                        htmlWriter.Write(chapter.Chapter.ChapterName);
                        htmlWriter.RenderEndTag();

                            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                            foreach (var scene in chapter.SceneBenchmarks)
                            {
                                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, episode.Episode.Id + ".html#" + scene.SceneName);
                                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "contents-scene");
                                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                                htmlWriter.Write(scene.SceneName);
                                htmlWriter.RenderEndTag();

                                htmlWriter.RenderEndTag();
                            }
                            htmlWriter.RenderEndTag();

                        htmlWriter.RenderEndTag();
                    }
                    htmlWriter.RenderEndTag();

                htmlWriter.RenderEndTag();
            }
            // Each Ul and Li is closed in reverse order of opening. If the pairs get out of step,
            // later content would nest inside the list.
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Writes the episode header, whose anchor matches the episode link in the contents, then
        /// one chapter container per chapter in order.
        /// </summary>
        private void RenderEpisodeBenchmark(HtmlTextWriter htmlWriter, EpisodeBenchmark episodeBenchmark, string path, BenchmarkSettings settings)
        {
            RenderHeader(htmlWriter, episodeBenchmark.Episode.Id, 2);

            foreach (var chapterBenchmark in episodeBenchmark.ChapterBenchmarks)
            {
                RenderChapterBenchmark(htmlWriter, chapterBenchmark, path, settings);
            }
        }

        /// <summary>
        /// Wraps a chapter in a chapter-container div with a level 3 header. The div is closed only
        /// after all of the chapter's scenes are written inside it.
        /// </summary>
        private void RenderChapterBenchmark(HtmlTextWriter htmlWriter, ChapterBenchmark chapterBenchmark, string path, BenchmarkSettings settings)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "chapter-container");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            RenderHeader(htmlWriter, chapterBenchmark.Chapter.ChapterName, 3);

            foreach (var sceneBenchmark in chapterBenchmark.SceneBenchmarks)
            {
                RenderSceneBenchmark(htmlWriter, sceneBenchmark, path, settings);
            }

            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Writes one scene block: header and back link, then a floating screenshot list. Next
        /// comes a statistics div with loading time, a memory summary and table, an optional mesh
        /// table, and warning and error lists. An empty div then clears the float. Ids and anchors
        /// are the scene name plus a suffix, and RenderCollapsableButtons rebuilds the same strings
        /// to target them.
        /// </summary>
        private void RenderSceneBenchmark(HtmlTextWriter htmlWriter, SceneBenchmark sceneBenchmark, string path, BenchmarkSettings settings)
        {
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "scene-container");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            // Level 4 header whose anchor name is the scene name, the target of the contents and
            // overview links.
            RenderHeader(htmlWriter, sceneBenchmark.SceneName, 4);

            // Relative link to the Contents anchor on index.html, which is written to the same
            // folder as every episode page.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, "index.html#Contents");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write("Back to Contents");
            htmlWriter.RenderEndTag();

            // Screenshot Container
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "screenshot-container");
            // Floated left by CSS at a fixed width; the statistics div beside it takes the rest of
            // the row.
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            foreach (var screenshot in sceneBenchmark.Screenshots)
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "font-weight:bold;");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlWriter.Write(screenshot.ShotName);
                htmlWriter.RenderEndTag();

                // Quality level, then size written as width x height, such as 1920x1080.
                htmlWriter.Write(", " + screenshot.QualityLevel.ToString() + ", " + screenshot.Width + "x" + screenshot.Height + ", ");

                // Same FPS thresholds as the performance overview, here coloring the inline FPS
                // label.
                string color = "#00cc00";
                if (screenshot.FPS <= 15)
                {
                    color = "#cc0000";
                }
                else if (screenshot.FPS <= 25)
                {
                    color = "#cccc00";
                }

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "background-color: " + color + "; color: #ffffff;");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Span);
                htmlWriter.Write(screenshot.FPS + " Fps");
                htmlWriter.RenderEndTag();

                htmlWriter.RenderEndTag();
                // The image entry is written only when screenshots were created. The file is
                // looked up in a subfolder named after the scene, and the image links to itself so
                // it can be opened at full size.
                if (settings.CreateScreenshots)
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);

                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, sceneBenchmark.SceneName + "/" + screenshot.FileName);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Src, sceneBenchmark.SceneName + "/" + screenshot.FileName);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Img);
                    htmlWriter.RenderEndTag(); // -BenchmarkImg
                    htmlWriter.RenderEndTag(); // -ImgLinkA

                    htmlWriter.RenderEndTag();
                }
            }
            // Ends the screenshot list, then the screenshot container div.
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag(); // -ScreenshotContainer


            // Statistics

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "statistics-container");
            // Its overflow:hidden rule keeps this div beside the floated screenshot column instead
            // of flowing under it.
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H5);
            htmlWriter.Write("Statistics");
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlWriter.Write("Loading Time: " + sceneBenchmark.LoadingTime.TotalSeconds + " seconds");
            htmlWriter.RenderEndTag();
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H5);
            htmlWriter.Write("Memory");
            htmlWriter.RenderEndTag();

            // The memory log sits in the scene subfolder when screenshots were created and next to
            // the page otherwise; for scene Town that is Town/Town.log versus Town.log.
            if (settings.CreateScreenshots)
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, sceneBenchmark.SceneName + "/" + sceneBenchmark.SceneName + ".log");
            else
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, sceneBenchmark.SceneName + ".log");

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write("Detailed Memory Log");
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            // Mono sizes are written as stored, without unit formatting.
            htmlWriter.Write("mono used: " + sceneBenchmark.MonoUsedSize);
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlWriter.Write("mono total: " + sceneBenchmark.MonoHeapSize);
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            // Total and TotalMem are separate MemoryData values, a count and a memory figure, both
            // written raw here. The overview formats the memory figure through GetTotalMemString
            // instead.
            htmlWriter.Write("scene total (cnt): " + sceneBenchmark.MemoryData.Total);
            htmlWriter.RenderEndTag();

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
            htmlWriter.Write("scene total (MB): " + sceneBenchmark.MemoryData.TotalMem);
            htmlWriter.RenderEndTag();

            htmlWriter.RenderEndTag();

            // Per-type memory table, written only when MemoryData has type entries.
            RenderMemoryData(htmlWriter, sceneBenchmark.MemoryData, sceneBenchmark);
            
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.H5);
            htmlWriter.Write("Geometry");
            htmlWriter.RenderEndTag();

            // The Geometry header is always written, but the mesh table appears only when polygon
            // counting was enabled.
            if (settings.CountPolys)
                RenderMeshData(htmlWriter, sceneBenchmark.Meshes, sceneBenchmark);

            // The warnings section is written only when at least one warning exists.
            if (sceneBenchmark.Warnings.Count > 0)
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.H5);
                htmlWriter.Write("Warnings (" + sceneBenchmark.Warnings.Count + ")");
                htmlWriter.RenderEndTag();

                // This string is both the anchor name and the list id. The collapse link scrolls
                // back to it, and expand/collapse find the list by it, since SceneName + "_" +
                // "warnings" is what RenderCollapsableButtons builds.
                string anchorName = sceneBenchmark.SceneName + "_warnings";
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Name, anchorName);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "output-list warning-list");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, anchorName);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                int i = 0;
                foreach (var warning in sceneBenchmark.Warnings)
                {
                    // The first five entries, indexes 0 to 4, stay visible. From the sixth on,
                    // each li gets the collapsable class and starts hidden; with 8 warnings,
                    // indexes 5, 6 and 7 are hidden.
                    if (i >= 5)
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "collapsable");
                    }
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    htmlWriter.Write(warning);
                    htmlWriter.RenderEndTag();
                    i++;
                }
                htmlWriter.RenderEndTag();

                // Closes the named anchor that wraps the list.
                htmlWriter.RenderEndTag();

                // Buttons are written only when something is hidden; 8 warnings give the text
                // more... (3 warnings). Block display brings the hidden list items back.
                if (sceneBenchmark.Warnings.Count > 5)
                {
                    RenderCollapsableButtons(htmlWriter, sceneBenchmark, "warnings", "more... (" + (sceneBenchmark.Warnings.Count - 5) + " warnings)", anchorName, "block");
                }
            }

            // Errors repeat the warning layout with an errors suffix, so the two lists get
            // separate ids and button pairs.
            if (sceneBenchmark.Errors.Count > 0)
            {
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.H5);
                htmlWriter.Write("Errors (" + sceneBenchmark.Errors.Count + ")");
                htmlWriter.RenderEndTag();

                string anchorName = sceneBenchmark.SceneName + "_errors";
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Name, anchorName);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "output-list error-list");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, anchorName);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);

                int i = 0;
                foreach (var error in sceneBenchmark.Errors)
                {
                    if (i >= 5)
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "collapsable");
                    }
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                    htmlWriter.Write(error);
                    htmlWriter.RenderEndTag();
                    i++;
                }
                htmlWriter.RenderEndTag();

                htmlWriter.RenderEndTag();

                if (sceneBenchmark.Errors.Count > 5)
                {
                    RenderCollapsableButtons(htmlWriter, sceneBenchmark, "errors", "more... (" + (sceneBenchmark.Errors.Count - 5) + " errors)", anchorName, "block");
                }
            }

            // Ends the statistics div.
            htmlWriter.RenderEndTag();



            // Empty div whose clear:both ends the screenshot float, so the scene container grows
            // around both columns.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "clear-container");
            htmlWriter.RenderBeginTag(HtmlTextWriterTag.Div);
            htmlWriter.RenderEndTag();

            // Ends the scene container opened at the top of the method.
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Writes a table of memory per type. Each bar shows that type's share of this scene's own
        /// total, unlike the overview, which scales against the maximum over all scenes. For
        /// example, 30 of a total of 120 gives a 25 percent bar.
        /// </summary>
        private void RenderMemoryData(HtmlTextWriter htmlWriter, MemoryData memoryData, SceneBenchmark sceneBenchmark)
        {
            // Read once and used as the denominator for every row.
            long totalMem = memoryData.TotalMem;

            if (memoryData.TypeMemory.Keys.Count > 0)
            {
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "tabledata");
                // No row gets the collapsable class, so every type stays visible and no buttons
                // are attached.
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, "memory_" + sceneBenchmark.SceneName);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Table);

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                htmlWriter.Write("Type");
                htmlWriter.RenderEndTag();

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Style, "width:100%");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                htmlWriter.Write("Memory");
                htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();

                foreach (var type in memoryData.TypeMemory.Keys)
                {
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                    htmlWriter.Write(type.ToString());
                    htmlWriter.RenderEndTag();

                    // The type's value is cast to double before dividing by the long total, so the
                    // share keeps its fraction until rounding.
                    RenderRelativeBar(htmlWriter, memoryData.GetMemString(type), (int)Math.Round((double)memoryData.TypeMemory[type] / totalMem * 100), "#6666CC");

                    htmlWriter.RenderEndTag();
                }

                htmlWriter.RenderEndTag();
            }
        }

        /// <summary>
        /// Writes a pair of links for a collapsable list: an expand link, visible at first, and a
        /// collapse link hidden by CSS. The element id passed to the scripts is SceneName + "_" +
        /// id and must match the id of the list or table. With scene Town and id errors, the target
        /// is Town_errors and the links are Town_errors_expand and Town_errors_collapse.
        /// </summary>
        private void RenderCollapsableButtons(HtmlTextWriter htmlWriter, SceneBenchmark sceneBenchmark, string id, string moreText, string anchorName, string displayMode)
        {
            string expandButtonName = sceneBenchmark.SceneName + "_" + id + "_expand";
            string collapseButtonName = sceneBenchmark.SceneName + "_" + id + "_collapse";

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "expand-button");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, expandButtonName);
            // javascript:void(0) keeps the expand click from navigating, so the page stays in
            // place while the hidden entries appear.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, "javascript:void(0)");
            // Passes the target id, the link itself, the collapse link id and the display mode to
            // the expand function defined in the page head.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, "expand('" + sceneBenchmark.SceneName + "_" + id + "', this, '" + collapseButtonName + "', '" + displayMode + "')");

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write(moreText);
            htmlWriter.RenderEndTag();

            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "collapse-button");
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, collapseButtonName);
            // After collapsing, the href jumps to the anchor above the list, so the reader returns
            // to its start once the extra entries vanish.
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Href, "#" + anchorName);
            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Onclick, "collapse('" + sceneBenchmark.SceneName + "_" + id + "', this, '" + expandButtonName + "')");

            htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);
            htmlWriter.Write("collapse list...");
            htmlWriter.RenderEndTag();
        }

        /// <summary>
        /// Writes a mesh table with object, mesh, vertex count, submesh count, materials and
        /// readability for each mesh. It is written only when the list has entries. Rows after the
        /// fifth start hidden, and the buttons that reveal them use table-row display.
        /// </summary>
        private void RenderMeshData(HtmlTextWriter htmlWriter, List<MeshMetadata> meshes, SceneBenchmark sceneBenchmark)
        {
            if (meshes.Count > 0)
            {
                // The anchor name differs from the table id (SceneName_meshdata). The anchor is
                // the scroll target of the collapse link, while the id is what the scripts search.
                string anchorName = sceneBenchmark.SceneName + "_meshdata_table";
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Name, anchorName);
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.A);

                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "tabledata");
                htmlWriter.AddAttribute(HtmlTextWriterAttribute.Id, sceneBenchmark.SceneName + "_meshdata");
                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Table);

                htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                    htmlWriter.Write("Object");
                    htmlWriter.RenderEndTag();

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                    htmlWriter.Write("Mesh");
                    htmlWriter.RenderEndTag();

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                    htmlWriter.Write("Vertices");
                    htmlWriter.RenderEndTag();

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                    htmlWriter.Write("Submeshes");
                    htmlWriter.RenderEndTag();

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                    htmlWriter.Write("Materials");
                    htmlWriter.RenderEndTag();

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Th);
                    htmlWriter.Write("Is Readable");
                    htmlWriter.RenderEndTag();
                htmlWriter.RenderEndTag();

                int i = 0;
                foreach (var mesh in meshes)
                {
                    // The class is queued before Tr so it lands on the row, hiding every row from
                    // index 5 on.
                    if (i >= 5)
                    {
                        htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "collapsable");
                    }

                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Tr);
                    
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        htmlWriter.Write(mesh.ObjectName);
                        htmlWriter.RenderEndTag();

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        htmlWriter.Write(mesh.MeshName);
                        htmlWriter.RenderEndTag();

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        htmlWriter.Write(mesh.Vertices.ToString());
                        htmlWriter.RenderEndTag();

                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        htmlWriter.Write(mesh.Submeshes.ToString());
                        htmlWriter.RenderEndTag();

                        // Cell class from renderer status: no material is marked negative, several
                        // materials warning, and a single material positive. No renderer, or a
                        // null RendererMetadata, leaves the cell unstyled. The class is queued
                        // before the Td opens.
                        if (mesh.RendererMetadata != null)
                        {
                            switch (mesh.RendererMetadata.Status)
                            {
                                case RendererMetadata.RendererStatus.NO_MATERIAL: htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "negative"); break;
                                case RendererMetadata.RendererStatus.MULTIPLE_MATERIALS: htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "warning"); break;
                                case RendererMetadata.RendererStatus.SINGLE_MATERIAL: htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "positive"); break;
                            }
                        }
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        // Cell content: text for no material or no renderer, otherwise a compact
                        // list of referenced material names. The class added inside goes onto that
                        // Ul, not the cell.
                        if (mesh.RendererMetadata != null)
                        {
                            switch (mesh.RendererMetadata.Status)
                            {
                                case RendererMetadata.RendererStatus.NO_MATERIAL: htmlWriter.Write("No Material"); break;
                                case RendererMetadata.RendererStatus.NO_RENDERER: htmlWriter.Write("No Renderer"); break;
                                case RendererMetadata.RendererStatus.MULTIPLE_MATERIALS:
                                case RendererMetadata.RendererStatus.SINGLE_MATERIAL:
                                    htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "list-small-nondescript");
                                    htmlWriter.RenderBeginTag(HtmlTextWriterTag.Ul);
                                    foreach (var material in mesh.RendererMetadata.ReferencedMaterials)
                                    {
                                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Li);
                                        htmlWriter.Write(material.Name);
                                        htmlWriter.RenderEndTag();
                                    }
                                    htmlWriter.RenderEndTag();
                                    break;
                            }
                        }
                        htmlWriter.RenderEndTag();

                        // A readable mesh is marked negative and a non-readable one positive.
                        if (mesh.IsReadable)
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "negative");
                        else
                            htmlWriter.AddAttribute(HtmlTextWriterAttribute.Class, "positive");
                        htmlWriter.RenderBeginTag(HtmlTextWriterTag.Td);
                        htmlWriter.Write(mesh.IsReadable ? "Yes" : "No");
                        htmlWriter.RenderEndTag();

                    htmlWriter.RenderEndTag();

                    i++;
                }

                // Ends the table, then the named anchor wrapping it.
                htmlWriter.RenderEndTag();

                htmlWriter.RenderEndTag();

                // After the loop, i equals the mesh count, so buttons appear only for more than
                // five meshes; 9 meshes give more... (4 meshes).
                if (i > 5)
                {
                    RenderCollapsableButtons(htmlWriter, sceneBenchmark, "meshdata", "more... (" + (i - 5) + " meshes)", anchorName, "table-row");
                }
            }
        }
    }
}
