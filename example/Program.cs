// Records an AXIS fund-hold request through AXISPGRequest and shows the message file it queued.
using System;
using System.IO;
using System.Linq;
using LORVETRO.PaymentGateway.PG;

// "EX" plus a yyMMddHHmmss stamp gives a 14-character reference; two runs in the same second
// repeat it.
string strTxnRefNo = "EX" + DateTime.Now.ToString("yyMMddHHmmss");
bool bSent = new AXISPGRequest().SendDataToAXISAndUpdatedinDBreturn("AXIS", strTxnRefNo, "EXUSR1", "HO", 2, "91234567890", 1500.50, 20000, false, "H", "ADMIN", "EXBATCH1", "EQ");
Console.WriteLine("Fund hold " + strTxnRefNo + " recorded and queued: " + bSent);

// This is the same root the queue writer files messages under.
string strRoot = Environment.GetEnvironmentVariable("PGBL_QUEUE_ROOT") ?? Path.Combine(Path.GetTempPath(), "pgbl-queues");
// Takes the newest .msg file under every queue folder; Last throws when there is none.
FileInfo objMessage = new DirectoryInfo(strRoot).GetFiles("*.msg", SearchOption.AllDirectories).OrderBy(f => f.LastWriteTimeUtc).Last();
Console.WriteLine("Queued message: " + objMessage.FullName + " (" + objMessage.Length + " bytes)");
