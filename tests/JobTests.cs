using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Xml;
using Node.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Node.RCRA.Tests
{
    public class JobTests
    {
        /// <summary>
        /// Each row becomes "flag:transition id" in submission order; a null id prints as nothing,
        /// so an unsent record shows as "0:".
        /// </summary>
        private static string Flags()
        {
            return string.Join(",", Store.Sql("select RCRA_FLAG, Transition_ID from EX_RCRA_DATA order by SUBMISSION_ID").Rows.Cast<DataRow>().Select(r => r[0] + ":" + r[1]));
        }

        [Fact]
        public void SubmitSendsKnownHandlersInOneZipAndMarksThemSent()
        {
            Store.Reset("VAD000000001", "VAD000000002", "VAD000000009");
            string log = Store.Output(() => Program.Run("RCRA Submit"));
            DataTable logRows = Store.Sql("select EPA_TRANSITION_ID, STATUS from SYS_NODE_LOG");
            string transactionID = (string)logRows.Rows[0][0];

            Assert.Equal("Pending", logRows.Rows.Cast<DataRow>().Single()[1]);
            // This handler's sequence lookup fails, so it is left out of the zip and its flag
            // stays "0:".
            Assert.Contains("GetHDMaxSequence failed for HandlerID:VAD000000009", log);
            Assert.Contains("Submitted | RCRA | Submission Transaction ID: " + transactionID, log);
            XmlDocument submitted = new XmlDocument();
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(Store.NodeFolder, transactionID, "RCRAHandler_1_5_2024_1_6_2024_INSERTUPDATE.zip")))
            {
                submitted.Load(zip.Entries.Single().Open());
            }
            XmlNodeList facilities = submitted.GetElementsByTagName("FacilitySubmission", "http://www.exchangenetwork.net/schema/RCRA/5");
            Assert.Equal(new[] { "1 4 VA001", "2 2 VA001" }, facilities.Cast<XmlNode>().Select(f => string.Join(" ", f.SelectNodes(".//text()").Cast<XmlNode>().Select(t => t.Value))));
            DataRow detail = Store.Sql("select EPA_TRANSITION_ID, SUB_START_DATE, SUB_STATUS_CD from EX_RCRA_SUB_DTL").Rows.Cast<DataRow>().Single();
            Assert.Equal(new object[] { transactionID, new System.DateTime(2024, 1, 5, 9, 0, 0), "Pending" }, detail.ItemArray);
            // The first two submissions share this transaction; the failed handler is not marked
            // as sent.
            Assert.Equal("1:" + transactionID + ",1:" + transactionID + ",0:", Flags());

            // With the EX_RCRA_SUB_DTL counter cleared, the second run must leave no second detail
            // row.
            Store.Sql("update SYS_IDENTITY_CODE set CUR_NUMBER = null where CODE_TABLE = @p0", "EX_RCRA_SUB_DTL");
            Store.AddHandler(4, "VAD000000002");
            Program.Run("RCRA Submit");
            // The counter is restored before the assertion, so the check sees only what the second
            // run left behind.
            Store.Sql("update SYS_IDENTITY_CODE set CUR_NUMBER = 1 where CODE_TABLE = @p0", "EX_RCRA_SUB_DTL");
            Assert.Equal(transactionID, Store.Sql("select EPA_TRANSITION_ID from EX_RCRA_SUB_DTL").Rows.Cast<DataRow>().Single()[0]);
        }

        [Fact]
        public void ReportKeepsFeedbackOfCompletedTransactionAndMailsIt()
        {
            Store.Reset("VAD000000002");
            string transactionID = Store.Submit();
            Store.SetStatus(transactionID, "Completed");
            File.WriteAllText(Path.Combine(Store.NodeFolder, transactionID, "RCRAStagingStatusReport.xml"), "<Report>accepted</Report>");
            // Only mail written after this point belongs to this run; the substring below reads
            // from this offset.
            int mailed = File.ReadAllText(Store.MailLog).Length;

            Program.Run("RCRA Report");

            DataRow logRow = Store.Sql("select STATUS, ERROR_FILE from SYS_NODE_LOG").Rows[0];
            Assert.Equal("Completed", logRow[0]);
            using (ZipArchive feedback = new ZipArchive(new MemoryStream((byte[])logRow[1])))
            {
                Assert.Equal("<Report>accepted</Report>", new StreamReader(feedback.GetEntry("RCRAStagingStatusReport.xml").Open()).ReadToEnd());
            }
            Assert.Equal(new object[] { "Completed", "<Report>accepted</Report>" }, Store.Sql("select SUB_STATUS_CD, SUB_ERROR_FILE from EX_RCRA_SUB_DTL").Rows[0].ItemArray);
            // A completed transaction moves its records to flag 2 and keeps the transaction id.
            Assert.Equal("2:" + transactionID, Flags());
            string mail = File.ReadAllText(Store.MailLog).Substring(mailed);
            Assert.Contains("rcra.staff@localhost", mail);
            Assert.Contains("filename=Feedback.zip", mail);
        }

        [Fact]
        public void FileHandlerReplacesReadsAndDeletesReport()
        {
            RCRAClsFileHandler handler = new RCRAClsFileHandler();
            string path = Path.Combine(Path.GetTempPath(), "rcra-report-test.xml");
            // The old content is longer than the new, so any leftover tail would make the saved
            // file unreadable as XML.
            File.WriteAllText(path, "<Report>old and longer</Report>");

            Assert.True(handler.SaveReport(path, Encoding.UTF8.GetBytes("<Report>new</Report>")));
            Assert.Equal("new", handler.GetXMLReport(path).DocumentElement.InnerText);
            handler.DeleteFile(path);
            // Once the file is deleted, reading the report gives null rather than an exception.
            Assert.Null(handler.GetXMLReport(path));
            // A path beneath an existing file cannot be written, so the save reports false instead
            // of throwing.
            Assert.False(handler.SaveReport(Path.Combine(path, "report.xml"), new byte[1]));
        }

        [Fact]
        public void LookupsFindTransactionAndSentRecordsAndOpenLog()
        {
            Store.Reset("VAD000000002");
            string transactionID = Store.Submit();
            RCRAClassDBHandler handler = new RCRAClassDBHandler("RCRAHandler");

            Assert.Equal(transactionID, handler.GetTransitionID("1"));
            Assert.True(handler.hasSentRecord(1));
            Assert.False(handler.hasSentRecord(0));
            // An operation log id of 0 is refused; 7 is accepted and gets the next node log id, 2,
            // after the submit's row.
            Assert.False(handler.CreateNewLog(0, "other"));
            Assert.True(handler.CreateNewLog(7, "other"));
            handler.Close();
            Assert.Equal(new object[] { 2, 7, "Pending" }, Store.Sql("select SYS_NODE_LOG_ID, NODE_OPERATION_LOG_ID, STATUS from SYS_NODE_LOG where EPA_TRANSITION_ID = @p0", "other").Rows[0].ItemArray);
        }

        [Fact]
        public void TooFewParametersAreLoggedAndChangeNothing()
        {
            Store.Reset("VAD000000002");
            string transactionID = Store.Submit();
            Store.SetStatus(transactionID, "Completed");
            Store.AddHandler(2, "VAD000000001");

            string log = Store.Output(() =>
            {
                // These arrays are shorter than each task needs, so both runs stop before touching
                // the database.
                new SubmitRCRAData().Execute(new string[6], Store.Param("RCRA Submit"));
                new GetRCRAReport().Execute(new string[5], Store.Param("RCRA Report"));
            });

            Assert.Contains(InvalidInputParameterException.errorMessageSubmit, log);
            Assert.Contains(InvalidInputParameterException.errorMessageDownload, log);
            Assert.Equal("Pending", Store.Sql("select STATUS from SYS_NODE_LOG").Rows.Cast<DataRow>().Single()[0]);
            Assert.Equal("1:" + transactionID + ",0:", Flags());
        }

        [Fact]
        public void FailedSignInRecordsNothing()
        {
            Store.Reset("VAD000000002");
            string[] parameters = Store.Parameters("RCRA Submit");
            // Blanking this entry makes sign-in fail before any log or detail row is written.
            parameters[2] = "";

            string log = Store.Output(() => new SubmitRCRAData().Execute(parameters, Store.Param("RCRA Submit")));

            Assert.Contains("Authentication Failed", log);
            Assert.Empty(Store.Sql("select 1 from SYS_NODE_LOG union all select 1 from EX_RCRA_SUB_DTL").Rows);
            Assert.Equal("0:", Flags());
        }

        [Fact]
        public void FailedTransactionReopensRecordsAndPendingOneIsOnlyLogged()
        {
            Store.Reset("VAD000000001");
            string failed = Store.Submit();
            Store.AddHandler(2, "VAD000000002");
            string pending = Store.Submit();
            Store.SetStatus(failed, "Failed");
            Store.SetStatus(pending, "Pending");
            string[] parameters = Store.Parameters("RCRA Report");
            parameters[1] = "RCRA Submit";

            string log = Store.Output(() => new GetRCRAReport().Execute(parameters, Store.Param("RCRA Report")));

            // The failed transaction's records drop back to flag 0 but keep its id, while the
            // pending one is left at 1.
            Assert.Equal("0:" + failed + ",1:" + pending, Flags());
            Assert.Equal("Failed,Pending", string.Join(",", Store.Sql("select STATUS from SYS_NODE_LOG order by SYS_NODE_LOG_ID").Rows.Cast<DataRow>().Select(r => r[0])));
            Assert.Contains("Trans ID:" + pending + " Status: Pending", log);
            Assert.Contains("No email receiver has been set up for this task.", log);
        }
    }
}
