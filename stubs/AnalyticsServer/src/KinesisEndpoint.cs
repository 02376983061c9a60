// Stand-in for the event stream's put-record calls (JSON 1.1 protocol, header X-Amz-Target
// Kinesis_20131202.PutRecord / PutRecords): keeps each record's stream, partition key and decoded
// data, and answers with sequence numbers as the stream would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace Ixtelin.Stubs
{
    public class StreamRecord
    {
        public string Data { get; set; }
        public string PartitionKey { get; set; }
        public string StreamName { get; set; }
    }

    public partial class AnalyticsServer
    {
        private long _sequence;

        public List<StreamRecord> Records { get; } = new List<StreamRecord>();

        /// <summary>Waits until at least count records have arrived; false on timeout.</summary>
        public bool WaitForRecords(int count, int timeoutMs)
        {
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < end)
            {
                lock (_lock)
                {
                    if (Records.Count >= count)
                    {
                        return true;
                    }
                }
                Thread.Sleep(50);
            }
            return false;
        }

        private void HandleStream(HttpListenerContext context, string body)
        {
            string target = context.Request.Headers["X-Amz-Target"] ?? string.Empty;
            JObject request = JObject.Parse(body);
            string stream = (string)request["StreamName"];
            JObject reply;
            if (target.EndsWith(".PutRecord", StringComparison.Ordinal))
            {
                reply = Put(stream, request);
            }
            else if (target.EndsWith(".PutRecords", StringComparison.Ordinal))
            {
                var results = ((JArray)request["Records"]).Cast<JObject>().Select(r => Put(stream, r)).ToList();
                reply = new JObject { ["FailedRecordCount"] = results.Count(r => r["ErrorCode"] != null), ["Records"] = new JArray(results) };
            }
            else
            {
                Reply(context, 400, "application/x-amz-json-1.1", "{\"__type\":\"UnknownOperationException\"}");
                return;
            }
            Reply(context, 200, "application/x-amz-json-1.1", reply.ToString(Newtonsoft.Json.Formatting.None));
        }

        private JObject Put(string stream, JObject entry)
        {
            string partitionKey = (string)entry["PartitionKey"];
            if (string.IsNullOrEmpty(partitionKey))
            {
                // A missing partition key fails only this record here; Kinesis rejects the whole
                // call.
                return new JObject { ["ErrorCode"] = "ValidationException", ["ErrorMessage"] = "PartitionKey is required" };
            }
            var record = new StreamRecord
            {
                StreamName = stream,
                PartitionKey = partitionKey,
                Data = Encoding.UTF8.GetString(Convert.FromBase64String((string)entry["Data"] ?? string.Empty))
            };
            lock (_lock)
            {
                Records.Add(record);
            }
            Record("record " + stream + " " + partitionKey + " " + record.Data);
            // Every key gets one fixed shard here, where Kinesis picks the shard by hashing the
            // key.
            return new JObject
            {
                ["SequenceNumber"] = Interlocked.Increment(ref _sequence).ToString("D20"),
                ["ShardId"] = "shardId-000000000000"
            };
        }
    }
}
