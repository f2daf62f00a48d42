/*
 * Runs one polling pass over XML trace files and a queue of pending file copies, and writes the
 * changes back to the database. The constructor reads three directory settings and calls
 * ProccessDirectories. That method deserializes each trace file with ParseTrace, hands every trace
 * to UpdateJob, and deletes the file once that returns. UpdateJob updates order actions from
 * report answers, appends SCAN entries to downloadfiles.txt through addDownloadFile, and collects
 * vehicle positions in editedCars. The same pass then works through downloadfiles.txt, so entries
 * queued by this run's traces are tried at once, and it finally saves every collected car.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SYTEVIO.Models;
using System.Configuration;
using PriroTec.Persistence.BaseClasses;
using RalraVo.PollService.Models;

namespace RalraVo.PollService
{
    public class Service
    {
        private String traceDir;
        /// <summary>
        /// The job file and destination directories are joined to file names by plain string
        /// concatenation, so each setting needs its trailing separator.
        /// </summary>
        private String jobFileDir;
        private String destinationJobFileDir;
        /// <summary>
        /// Holds the cars whose position changed during this pass, one object per CarLicense;
        /// UpdateJob fills it, and ProccessDirectories saves each entry only after all traces and
        /// downloads are done.
        /// </summary>
        private List<SYTEVIO.Models.Car> editedCars = new List<Car>();

        /// <summary>
        /// All work runs inside the constructor, so creating a Service performs a full pass. A
        /// missing setting yields null, and a null trace-directory makes Directory.GetFiles throw
        /// outside any try block.
        /// </summary>
        public Service()
        {
            this.traceDir = ConfigurationManager.AppSettings["trace-directory"];
            this.jobFileDir = ConfigurationManager.AppSettings["jobfile-directory"];
            this.destinationJobFileDir = ConfigurationManager.AppSettings["destination-jobfile-directory"];
            // Errorlog.txt also records progress lines such as this one, not only errors.
            this.LogError("Started!");
            this.ProccessDirectories();
        }

        private void ProccessDirectories()
        {
            // Each trace file has its own try block: a file whose traces throw is kept for the
            // next run, while the other files are still processed and deleted.
            Directory.GetFiles(this.traceDir, "*.xml").ToList().ForEach(x =>
            {
                try
                {
                    this.ParseTrace(x);
                    // Runs only after ParseTrace returns. Because ParseTrace catches
                    // deserialization errors and returns normally, a file that cannot be read is
                    // deleted as well.
                    File.Delete(x);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    this.LogError(e.ToString());
                }
            });

            // process jobFiles
            try
            {
                // The file is resolved against the working directory; it is the same file that
                // addDownloadFile appends to.
                if (File.Exists("downloadfiles.txt"))
                {
                    Console.WriteLine("Check files for download");
                    List<String> downloadFiles = new List<string>();
                    List<String> restDownloaded = new List<string>();
                    downloadFiles = File.ReadAllLines("downloadfiles.txt").ToList();
                    foreach (string line in downloadFiles)
                    {
                        // Each line holds ticks##order##file, as written by addDownloadFile; a
                        // line with fewer than three parts, such as one with an empty file name,
                        // is skipped like an invalid name.
                        string[] parts = line.Split(new string[] { "##" }, StringSplitOptions.RemoveEmptyEntries);

                        // Both names must be bare file names, since parts[1] becomes a folder
                        // under destinationJobFileDir and parts[2] a file in jobFileDir. For
                        // example, 'a/b.pdf' fails, and the line is logged and left out of the
                        // rewritten list.
                        if (parts.Length < 3 || !IsPlainFileName(parts[2]) || !IsPlainFileName(parts[1]))
                        {
                            this.LogError("Skipping download entry with invalid file name: " + line);
                            continue;
                        }
                        
                        // When the job file is present in jobFileDir, it is moved into a folder
                        // named after the order number; otherwise the entry is kept or expired
                        // below.
                        if (File.Exists(this.jobFileDir + parts[2]))
                        {
                            if (!Directory.Exists(this.destinationJobFileDir + parts[1]))
                            {
                                Directory.CreateDirectory(this.destinationJobFileDir + parts[1]);
                            }

                            this.LogError("Copy file by order " + parts[1] + " --> " + parts[2]);

                            // A file of the same name already in the order folder is overwritten.
                            File.Copy(this.jobFileDir + parts[2], this.destinationJobFileDir + parts[1] + "/" + parts[2], true);
                            System.Threading.Thread.Sleep(50);
                            File.Delete(this.jobFileDir + parts[2]);
                        }
                        else
                        {
                            // An entry whose file is missing is kept while it is younger than
                            // three days: one written two days ago survives the rewrite, one
                            // written four days ago is dropped. A non-numeric tick field makes
                            // long.Parse throw into the outer catch, so the list is not rewritten
                            // and the later lines wait for the next run.
                            if (TimeSpan.FromTicks(DateTime.Now.Ticks - long.Parse(parts[0])).TotalDays < 3)
                            {
                                restDownloaded.Add(line);
                            }
                        }
                    }

                    // The list is replaced by restDownloaded, so copied, expired and invalid lines
                    // all disappear from it.
                    File.Delete("downloadfiles.txt");
                    System.Threading.Thread.Sleep(100);
                    File.WriteAllLines("downloadfiles.txt", restDownloaded.ToArray());
                }
            }
            catch (Exception e)
            {
                this.LogError("Error copy files :: " + e.ToString());
            }

            // Runs after both phases, so each car is saved once, with the last coordinate set
            // during this pass. It sits outside the try blocks, so a failing Update ends the run.
            foreach (Car editedCar in this.editedCars)
            {
                editedCar.SetModified();
                ModelBaseFunctions.Update(editedCar);
            }
        }

        /// <summary>
        /// Deserializes the whole file and closes the stream before any trace is handled, so the
        /// file is no longer held open when the caller deletes it.
        /// </summary>
        private void ParseTrace(String fileName)
        {
            var ser = new XmlSerializer(typeof(traces));
            FileStream fs = null;
            traces report = null;
            try
            {
                fs = new FileStream(fileName, FileMode.Open);
                report = ser.Deserialize(fs) as traces;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                // Returning here reports no failure to the caller.
                return;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
            }
            // A root with no trace elements leaves Items null; the exception then reaches the
            // catch in ProccessDirectories and the file is kept. An exception from UpdateJob stops
            // the remaining traces of this file, while traces already handled stay applied.
            report.Items.ToList().ForEach(x =>
            {
                this.UpdateJob(x);
            });
        }

        /// <summary>
        /// Accepts only a bare name that is usable as one path segment. Empty or whitespace names,
        /// '.', '..', names with invalid characters, and names that Path.GetFileName would shorten,
        /// such as 'x\y.pdf', all return false.
        /// </summary>
        private static bool IsPlainFileName(String name)
        {
            if (String.IsNullOrWhiteSpace(name) || name == "." || name == "..")
            {
                return false;
            }
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                return false;
            }
            return name == Path.GetFileName(name);
        }

        /// <summary>
        /// Appends one line in the form ticks##order##file. ProccessDirectories splits on '##' and
        /// uses the ticks to expire the entry after three days, so neither name may contain '##'.
        /// </summary>
        private void addDownloadFile(String ordernumber, String filename)
        {
            File.AppendAllText("downloadfiles.txt", DateTime.Now.Ticks.ToString() + "##" + ordernumber + "##" + filename + Environment.NewLine);
        }

        /// <summary>
        /// Chooses one branch per trace: type 12 or 13 with an AFRE property carries a Report, type
        /// 10 with an AID only refreshes Lifetime_Id, and any other trace with coordinates and a
        /// source moves a car. A type 12 or 13 trace with AFRE never reaches the coordinate branch,
        /// even when its report id matches none of the cases.
        /// </summary>
        private void UpdateJob(tracesTrace trace)
        {
            if ((trace.type == "13" || trace.type == "12") && trace.property != null && trace.property.Any(x => x.key == "AFRE"))
            {
                var ser = new XmlSerializer(typeof(Report));
                StringReader sr = null;
                Report report = null;
                try
                {
                    // The AFRE value holds a second XML document; when it fails to parse, report
                    // stays null and neither report case runs.
                    sr = new StringReader(trace.property.ToList().Find(x => x.key == "AFRE").value);
                    report = ser.Deserialize(sr) as Report;
                }
                catch (Exception e)
                {
                    Console.WriteLine("Can't parse xml file: " + e.ToString());
                }
                finally
                {
                    // sr stays null when the StringReader constructor throws.
                    if (sr != null)
                    {
                        sr.Close();
                    }
                }

                if (report != null && (report.id == "LADEN" || report.id == "LOSSEN"))
                {
                    // A report without Answer elements leaves Answer null, so ToList throws and
                    // processing of this file ends in the caller.
                    var answers = report.Answer.ToList();
                    var AID = trace.property.FirstOrDefault(x => x.key == "AID")?.value;
                    // AID has the form shift-id, so '12-345' gives tmpId 345; a value containing
                    // '-m', such as '12-m3', is skipped.
                    if (!String.IsNullOrEmpty(AID) && !AID.Contains("-m"))
                    {
                        Console.WriteLine(report.id);
                        var aids = AID.Split('-');
                        if (aids.Length != 2)
                        {
                            Console.WriteLine("Invalid AID");
                        }
                        else
                        {
                            int tmpShift;
                            int tmpId;
                            // Both parts must be integers and the second must be positive; the
                            // order action is fetched by the second part only.
                            if (int.TryParse(aids[0], out tmpShift) && int.TryParse(aids[1], out tmpId) && tmpId > 0)
                            {
                                Console.WriteLine("Valid AID");
                                var orderAction = ModelBaseFunctions.Get<OrderAction>(tmpId);
                                this.LogError("JOB: " + tmpId.ToString());
                                // An Id of 0 is handled like a missing row.
                                if (orderAction == null || orderAction.Id == 0)
                                {
                                    this.LogError("Error getting orderAction " + tmpId.ToString());
                                    Console.WriteLine("Error getting orderAction " + tmpId.ToString());
                                }
                                else
                                {
                                    // LADEN and LOSSEN read the same two questions but store them
                                    // the other way round: under LOSSEN, AANTLO goes to
                                    // Packing_Unloaded and AANTRET to Packing_Loaded. Each answer
                                    // reads only its first value, and int.Parse throws on a
                                    // non-numeric amount.
                                    if (report.id == "LADEN")
                                    {
                                        if (answers.Find(x => x.question == "AANTLO") != null)
                                        {
                                            // Load
                                            var answerAmount = answers.Find(x => x.question == "AANTLO").Value[0].value ?? String.Empty;
                                            if (!String.IsNullOrEmpty(answerAmount))
                                            {
                                                orderAction.Packing_Loaded = int.Parse(answerAmount);
                                            }
                                        }
                                        if (answers.Find(x => x.question == "AANTRET") != null)
                                        {
                                            // Unload
                                            var answerAmount = answers.Find(x => x.question == "AANTRET").Value[0].value ?? String.Empty;
                                            if (!String.IsNullOrEmpty(answerAmount))
                                            {
                                                orderAction.Packing_Unloaded = int.Parse(answerAmount);
                                            }
                                        }
                                        orderAction.LastFleetState = "gereed";
                                        orderAction.IsDone = true;
                                    }
                                    else if (report.id == "LOSSEN")
                                    {
                                        if (answers.Find(x => x.question == "AANTLO") != null)
                                        {
                                            var answerAmount = answers.Find(x => x.question == "AANTLO").Value[0].value ?? String.Empty;
                                            if (!String.IsNullOrEmpty(answerAmount))
                                            {
                                                orderAction.Packing_Unloaded = int.Parse(answerAmount);
                                            }
                                        }
                                        if (answers.Find(x => x.question == "AANTRET") != null)
                                        {
                                            var answerAmount = answers.Find(x => x.question == "AANTRET").Value[0].value ?? String.Empty;
                                            if (!String.IsNullOrEmpty(answerAmount))
                                            {
                                                orderAction.Packing_Loaded = int.Parse(answerAmount);
                                            }
                                        }
                                        orderAction.LastFleetState = "gereed";
                                        orderAction.IsDone = true;
                                    }
                                    // The following answers apply to both report ids; a missing
                                    // question or an empty value leaves the field unchanged.
                                    var cmrAnswer = answers.Find(x => x.question == "PBNR");
                                    if (cmrAnswer != null)
                                    {
                                        var cmr = cmrAnswer.Value[0].value ?? String.Empty;
                                        // The trimmed value must be longer than one character, but
                                        // the untrimmed value is stored: ' 7 ' trims to '7' and is
                                        // ignored, while ' 78 ' is saved with its spaces.
                                        if (!String.IsNullOrEmpty(cmr) && cmr.Trim().Length > 1)
                                        {
                                            orderAction.CMR = cmr;
                                        }
                                    }
                                    var commentAnswer = answers.Find(x => x.question == "OPME");
                                    if (commentAnswer != null)
                                    {
                                        var comment = commentAnswer.Value[0].value ?? String.Empty;
                                        if (!String.IsNullOrEmpty(comment))
                                        {
                                            orderAction.Comment = comment;
                                        }
                                    }
                                    var poAnswer = answers.Find(x => x.question == "GEW1");
                                    if (poAnswer != null)
                                    {
                                        var po = poAnswer.Value[0].value ?? String.Empty;
                                        if (!String.IsNullOrEmpty(po))
                                        {
                                            // Only the first order line receives the weight, and
                                            // only a positive decimal is accepted; '0' or 'abc'
                                            // leave KgTotal unchanged.
                                            if (orderAction.OrderLines != null && orderAction.OrderLines.Count() > 0)
                                            {
                                                decimal tmpKg = new decimal();
                                                if (decimal.TryParse(po, out tmpKg) && tmpKg > 0)
                                                {
                                                    orderAction.OrderLines[0].KgTotal = tmpKg;
                                                    orderAction.OrderLines[0].SetModified();
                                                }
                                            }
                                        }
                                    }

                                    //check if lifetime has a lifetime id and change it accordingly
                                    orderAction.Lifetime_Id = trace.property.FirstOrDefault(x => x.key == "LID")?.value ?? orderAction.Lifetime_Id;

                                    // The order action is saved even when no answer changed a
                                    // field, since one of the two report cases above always sets
                                    // LastFleetState and IsDone.
                                    orderAction.SetModified();
                                    ModelBaseFunctions.Update(orderAction);
                                    this.LogError("Updated job : " + tmpId.ToString());
                                    Console.WriteLine("Updated database");
                                }
                            }
                        }
                    }
                }
                else if (report != null && report.id == "SCAN")
                {
                    Order assignedOrder = null;
                    // UPDATE ORDER WITH SCAN DOWNLOAD;
                    if (assignedOrder == null)
                    {
                        var answers = report.Answer.ToList();                        
                        var commenntAnswer = answers.FirstOrDefault(ans => ans.question == "OPME");
                        if (commenntAnswer != null && commenntAnswer.Value.Length > 0)
                        {
                            // The SCAN report names the order through its OPME answer, which must
                            // trim to 2 to 24 characters. Single quotes are doubled before the
                            // text is placed in the query.
                            var orderNumber = commenntAnswer.Value[0].value.Trim();
                            if (orderNumber.Length > 1 && orderNumber.Length < 25)
                            {
                                assignedOrder = ModelBaseFunctions.Find<Order>("Id like '" + orderNumber.Replace("'", "''") + "'").FirstOrDefault();
                            }
                        }
                    }

                    if (assignedOrder != null && assignedOrder.Id > 0)
                    {
                        var answers = report.Answer.ToList();
                        // Each SCAN answer with a value queues one download line, so several scans
                        // on one report queue several files for the same order; the copy itself
                        // happens later in ProccessDirectories.
                        foreach (var scanAnswer in answers.FindAll(ans => ans.question == "SCAN"))
                        {
                            if (scanAnswer.Value.Length > 0)
                            {
                                var val = scanAnswer.Value[0].value;
                                this.LogError("SCAN-> Order: " + assignedOrder.Id.ToString() + "  add to download file : " + val);
                                Console.WriteLine("SCAN-> order: " + assignedOrder.Id.ToString() + " add to download file : " + val);
                                this.addDownloadFile(assignedOrder.Id.ToString(), val);
                            }
                        }
                    }
                    else
                    {
                        this.LogError("Scan found aid - " + trace.source);
                    }
                }
                
            }
            else if (trace.type == "10" && trace.property != null && trace.property.Any(x => x.key == "AID"))
            {
                // Unlike the report branch, this path does not reject '-m' AIDs or non-positive
                // ids, and it changes only Lifetime_Id.
                var AID = trace.property.First(x => x.key == "AID").value;
                if (!String.IsNullOrEmpty(AID))
                {
                    var aids = AID.Split('-');
                    if (aids.Length != 2)
                    {
                        Console.WriteLine("Invalid AID");
                    }
                    else
                    {
                        int tmpShift;
                        int tmpId;
                        if (int.TryParse(aids[0], out tmpShift) && int.TryParse(aids[1], out tmpId))
                        {
                            Console.WriteLine("Valid AID");
                            var orderAction = ModelBaseFunctions.Get<OrderAction>(tmpId);
                            if (orderAction != null)
                            {
                                // The same LID rule applies: a missing LID keeps the old one.
                                orderAction.Lifetime_Id = trace.property.FirstOrDefault(x => x.key == "LID")?.value ?? orderAction.Lifetime_Id;
                                orderAction.SetModified();
                                ModelBaseFunctions.Update(orderAction);
                            }
                        }
                    }
                }
            }
            else if (trace.coordinate != null && trace.source != null && trace.coordinate.Length > 0 && trace.source.Length > 0)
            {
                // Each coordinate overwrites the previous one, so the car keeps the last
                // coordinate of the trace; latitude and longitude are stored as the raw strings.
                foreach (var coordinate in trace.coordinate)
                {
                    // editedCars is checked first, so repeated traces for one license reuse the
                    // same object instead of loading a new copy. A license that is not found in
                    // the database is looked up again for every coordinate.
                    Car ourCar = this.editedCars.Find(x => x.CarLicense == trace.source);
                    if (ourCar == null)
                    {
                        ourCar = ModelBaseFunctions.Find<Car>("CarLicense = '" + trace.source.Replace("'", "''") + "'").FirstOrDefault();
                        if (ourCar != null)
                        {
                            ourCar.SetModified();
                            this.editedCars.Add(ourCar);
                        }
                    }
                    if (ourCar != null)
                    {
                        ourCar.CurrentLatitude = coordinate.latitude;
                        ourCar.CurrentLongitude = coordinate.longitude;
                    }
                }
            }
        }

        /// <summary>
        /// Opens Errorlog.txt in the working directory, appends one timestamped line and closes the
        /// file on each call; an exception while writing reaches the caller.
        /// </summary>
        private void LogError(String text)
        {
            TextWriter sw = new StreamWriter("Errorlog.txt", true);
            sw.WriteLine(DateTime.Now.ToString() + " --> " + text);
            sw.Close();
        }
    }
}
