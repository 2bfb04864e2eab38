/*
 * Runs a mail merge through Microsoft Publisher automation in a fixed order: SetUp, then Merge,
 * then Print, then TearDown. SetUp writes the merge data to a file and opens the template
 * publication. Merge points that publication at the data file and produces a new merged
 * publication, which Print sends to the given printer. The data file path and the three Publisher
 * objects are fields so that each stage can use what the previous stage created.
 */
using System.IO;
using Publisher = Microsoft.Office.Interop.Publisher;
using GalvoZa.PccPlus.Service;

namespace GalvoZa.PccPlus.Core {
    public class MsPublisherMailMerge : PccPlusMailMerge {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger("Core");

        private string _dataFilePath;

        protected Publisher.Application publisher;
        protected Publisher.Document publication;
        protected Publisher.Document mergedPublication;

        public MsPublisherMailMerge() { }

        public override bool SetUp(PccPlusTemplate aTemplate) {
            Template(aTemplate);
            log.Debug("Writing merge data");
            // The returned path is kept because Merge opens it later as the data source.
            _dataFilePath = MergeData().WriteDataWithHeaderFile(aTemplate);
            log.Debug("Wrote merge data to:  " + _dataFilePath);

            log.Debug("Open MS Publisher");
            // Starts a Publisher instance that stays open until TearDown calls Quit.
            publisher = new Publisher.ApplicationClass();
            publication = publisher.Open(Template().TemplatePath());
            return true;
        }

        public override bool Merge() {
            string templateFilePath = Template().TemplatePath();
            // Only the template path is checked here, and a missing file is reported with the
            // FILE_NOT_FOUND exit code.
            if (! File.Exists(templateFilePath)) {
                throw new PccPlusPrintServiceException("Can't find::" + templateFilePath, ExitPccPlusPrintProtocol.FILE_NOT_FOUND);
            }
            log.Debug("Merging data with MS Publisher:  " + _dataFilePath);
            publication.MailMerge.OpenDataSource(_dataFilePath);
            // The result goes to a separate publication, so the opened template is not changed by
            // the merge.
            mergedPublication = publication.MailMerge.Execute(false, Publisher.PbMailMergeDestination.pbMergeToNewPublication);
            return true;
        }

        public override void Print(Printer aPrinter) {
            log.Debug("Printing MS Publisher");
            // Needs a successful Merge first, because mergedPublication stays null until then.
            mergedPublication.ActivePrinter = aPrinter.Descriptor();
            mergedPublication.PrintOut();
        }

        public override bool TearDown() {
            log.Debug("Closing MS Publisher publications");
            // mergedPublication is still null when Merge never ran or failed, so only a merged
            // publication that exists is closed.
            if (mergedPublication != null) {
                mergedPublication.Close();
            }
            publication.Close();
            log.Debug("Quiting MS Publisher");
            publisher.Quit();
            return true;
        }
    }
}
