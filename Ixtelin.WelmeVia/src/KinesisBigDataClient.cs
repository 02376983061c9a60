/*
 * Sends analytics events to an Amazon Kinesis stream. Each send path fills defaults (event id,
 * session id, uuid, fingerprint, timestamp, app version) and gets a credential through
 * GetCredentialAsync. It then takes the shared AmazonKinesisClient from GetClient, serializes each
 * event to compact JSON, and writes one record (PutRecord) or a batch (PutRecords).
 * GetCredentialAsync caches the credential under _lockObj and asks the provider for a new one once
 * the cached one is within five minutes of expiring. A new credential tells GetClient to rebuild
 * the client. Dispose cancels _releaseCts, which aborts pending credential fetches, retry delays
 * and uploads.
 */
using Amazon.Kinesis;
using Amazon.Kinesis.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

//aws kinesis sdk documentation:
//http://docs.aws.amazon.com/sdkfornet/latest/apidocs/items/MKinesisAmazonKinesisClient.html
namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// Client for upload data to big data center.
    /// </summary>
    public class KinesisBigDataClient
    {
        /// <summary>
        /// The kinesis client object which  used for upload to shared stream. 
        /// </summary>
        private AmazonKinesisClient _client;

        /// <summary>
        /// The user token, it used for re-login and generate new credentails with authentication.
        /// </summary>
        private string _userToken;

        /// <summary>
        /// The Ixtelin app version or other software version.
        /// </summary>
        private readonly string _appVersion;

        /// <summary>
        /// Source of credentials; disposed along with this client when it implements IDisposable.
        /// </summary>
        private readonly IIxtelinBigDataCredentialProvider _credProvider;
        /// <summary>
        /// Set to 24 hours after a new user token is stored; a value within five minutes of now
        /// forces a new token on the next refresh.
        /// </summary>
        private DateTime _userTokenExpiration;
        /// <summary>
        /// Cached credential shared by all sends until it nears expiry.
        /// </summary>
        private KinesisCredential _kinesisCredential;
        /// <summary>
        /// One serializer for all events, set to unindented output so each record is a single JSON
        /// line.
        /// </summary>
        private readonly JsonSerializer _serializer;
        /// <summary>
        /// Guards _client, _kinesisCredential, _userToken and _userTokenExpiration; network calls
        /// run outside the lock.
        /// </summary>
        private readonly object _lockObj = new object();
        /// <summary>
        /// Its token is passed to the provider, the retry delays and every Kinesis call.
        /// </summary>
        private readonly CancellationTokenSource _releaseCts = new CancellationTokenSource();

        public KinesisBigDataClient(string appVersion = null, IIxtelinBigDataCredentialProvider credProvider = null)
        {
            // The executing assembly's version is used only when no appVersion is passed.
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            _appVersion = appVersion ?? version.ToString();
            _credProvider = credProvider ?? new DefaultBigDataCredentialProvider();
            _serializer = JsonSerializer.CreateDefault(new JsonSerializerSettings { Formatting = Formatting.None });
            //hold a credential copy
            _ = GetCredentialAsync(noAuth: true, "RZR_0000000000000000000000000000");
        }

        /// <summary>
        /// Send single data item use default UUID, DeviceFingerprint .
        /// </summary>
        public Task SendDataAsync(KinesisDataItem dataItem)
        {
            // Maps the item onto the full overload with a value of 0 and defaults for every id; a
            // null item sends nothing.
            if (dataItem != null)
                return SendDataAsync(dataItem.UnixTimestamp, dataItem.EventCategory, dataItem.EventAction, dataItem.EventLabel, 0, dataItem.EventDimensions);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Upload cross promotion data item and its associated information.
        /// </summary>
        public Task SendDataAsync(KinesisCrossPromData crossPromData)
        {
            // A null object, a null queue or an empty queue completes at once without any network
            // call.
            if(crossPromData != null && crossPromData.DataItems != null && crossPromData.DataItems.Count > 0)
            {
                // Each event is built with empty ids so that SendDatasAsync fills them in.
                Queue<IxtelinBigDataEvent> events = new Queue<IxtelinBigDataEvent>();
                foreach(var item in crossPromData.DataItems)
                {
                    var bigDataEvent = new IxtelinBigDataEvent();
                    // The item's dictionary reference is assigned, not copied.
                    bigDataEvent.EventDimensions = item.EventDimensions;
                    bigDataEvent.EventCategory = item.EventCategory;
                    bigDataEvent.EventAction = item.EventAction;
                    bigDataEvent.EventLabel = item.EventLabel;
                    bigDataEvent.UnixTimestamp = item.UnixTimestamp;
                    events.Enqueue(bigDataEvent);
                }

                //exceptions handled by sendDatasAsync
                return SendDatasAsync(events, Guid.NewGuid().ToString(), null, null);
            }
            // Returned for the early-exit case so callers can always await the result.
            return Task.CompletedTask;           
        }

        /// <summary>
        /// Send single data item, use default UUID, DeviceFingerprint.
        /// </summary>
        /// <param name="unixTimestamp">Event timestamp, it doesn't use local time. If value is 0.0, it will use a default value.</param>
        /// <param name="category"></param>
        /// <param name="action"></param>
        /// <param name="label"></param>
        /// <param name="value"></param>
        /// <param name="dimensions"></param>
        public Task SendDataAsync(double unixTimestamp, string category, string action, string label = null, long value = 0,
            Dictionary<string, object> dimensions = null)
        {
            // Passing nulls for the ids, fingerprint and option action makes the full overload
            // apply its defaults.
            return SendDataAsync(null, null, null, null, null, unixTimestamp, category, action, label, value, dimensions, null);
        }


        /// <summary>
        /// For the Kinesis stream of Mixpanel device.
        /// </summary>
        public async Task SendDataAsync(
            string eventId,
            string sessionId,
            string uuid,
            string userToken,
            string fingerprint,
            double timestamp,
            string category,
            string action,
            string label,
            long value,
            Dictionary<string, object> dimensions,
            Action<PutRecordRequest> optionAction)
        {
            // "N" format gives 32 hex digits without hyphens.
            if (string.IsNullOrEmpty(eventId))
                eventId = Guid.NewGuid().ToString("N");

            // Reuses one session id per client instance, so events from the same client share it.
            if (string.IsNullOrEmpty(sessionId))
                sessionId = GetDefaultSessionID();

            // A null or empty uuid falls back to the fixed default id, which then also becomes the
            // partition key below.
            uuid = string.IsNullOrEmpty(uuid) ? "RZR_0000000000000000000000000000" : uuid;
            uuid = uuid.Replace("rzr", "RZR");

            if (string.IsNullOrEmpty(fingerprint))
                fingerprint = GetDefaultDeviceFingerPrint();

            // A timestamp of exactly 0 is replaced with the current time.
            if (timestamp == 0)
                timestamp = GetDefaultUnixTimestamp();

            // After three failed tries this throws IxtelinBigDataException; in this overload that
            // exception reaches the caller.
            var credentialTuple = await GetCredentialAsync(noAuth: true, "RZR_0000000000000000000000000000");
            // Item2 is true for a freshly fetched credential, which makes GetClient replace its
            // client.
            var client = GetClient(credentialTuple.Item1, credentialTuple.Item2);

            // Every string member gets an empty string in place of null, so the JSON has no null
            // fields.
            var data = new IxtelinBigDataEvent()
            {
                EventID = eventId,
                IP = credentialTuple.Item1?.ClientIp ?? string.Empty,
                SessionID = sessionId ?? string.Empty,
                UUID = uuid,
                AppVersion = _appVersion ?? string.Empty,
                DeviceFingerprint = fingerprint ?? string.Empty,
                UnixTimestamp = timestamp,
                EventCategory = category ?? string.Empty,
                EventAction = action ?? string.Empty,
                EventLabel = label ?? string.Empty,
                EventValue = value,
                EventDimensions = dimensions ?? new Dictionary<string, object>()
            };

            // The stream lives until PutRecordAsync finishes, since the request reads from it.
            using (MemoryStream stream = new MemoryStream())
            using (StreamWriter writer = new StreamWriter(stream))
            {
                _serializer.Serialize(writer, data, typeof(IxtelinBigDataEvent));

                // Flushing pushes the writer's buffered bytes into the stream, and rewinding lets
                // the SDK read from the start instead of the end.
                writer.Flush();
                stream.Seek(0, SeekOrigin.Begin);

                // Using the uuid as partition key sends all events of one uuid to the same shard.
                PutRecordRequest recordsRequest = new PutRecordRequest
                {
                    StreamName = credentialTuple.Item1.StreamName,
                    Data = stream,
                    PartitionKey = uuid
                };

                // Runs last, so the caller can change any field of the request, including the
                // stream or partition key.
                optionAction?.Invoke(recordsRequest);

                await client.PutRecordAsync(recordsRequest, _releaseCts.Token);
            }
        }

        /// <summary>
        /// Small stream batch 
        /// </summary>
        public async Task SendDatasAsync(
            Queue<IxtelinBigDataEvent> datas,
            string uuid = null,
            string userToken = null,
            Action<PutRecordsRequest> optionAction = null)
        {
            // Collects one entry per event that serialized successfully.
            var recordsEntries = new List<PutRecordsRequestEntry>();
            // This call sits outside the try block below, so a credential failure is thrown to the
            // caller.
            var credentialTuple = await GetCredentialAsync(noAuth: true, "RZR_0000000000000000000000000000");
            // Events are changed in place and the queue is not dequeued, so the caller sees the
            // filled-in values afterwards.
            foreach (IxtelinBigDataEvent data in datas)
            {
                if (string.IsNullOrEmpty(data.EventID))
                    data.EventID = Guid.NewGuid().ToString("N");

                // The IP is always overwritten with the one from the credential, even if the event
                // already had one.
                data.IP = credentialTuple.Item1?.ClientIp ?? string.Empty;

                if (string.IsNullOrEmpty(data.SessionID))
                    data.SessionID = GetDefaultSessionID();

                // Batch uuid example: an event with empty UUID and uuid "abc" gets "abc"; with
                // both empty it gets the fixed default.
                if (string.IsNullOrEmpty(data.UUID))
                    data.UUID = !string.IsNullOrEmpty(uuid) ? uuid : "RZR_0000000000000000000000000000";
                data.UUID = data.UUID.Replace("rzr_", "RZR_");

                // The app version is always overwritten with this client's value.
                data.AppVersion = _appVersion ?? string.Empty;

                if (string.IsNullOrEmpty(data.DeviceFingerprint))
                    data.DeviceFingerprint = GetDefaultDeviceFingerPrint();

                if (data.UnixTimestamp == 0)
                    data.UnixTimestamp = GetDefaultUnixTimestamp();

                data.EventCategory = data.EventCategory ?? string.Empty;
                data.EventAction = data.EventAction ?? string.Empty;
                data.EventLabel = data.EventLabel ?? string.Empty;
                data.EventDimensions = data.EventDimensions ?? new Dictionary<string, object>();

                // Not wrapped in using, because the stream must stay open until the batch is sent;
                // the finally block disposes it.
                MemoryStream stream = new MemoryStream();
                StreamWriter writer = new StreamWriter(stream);
                try
                {
                    _serializer.Serialize(writer, data, typeof(IxtelinBigDataEvent));

                    writer.Flush();
                    stream.Seek(0, SeekOrigin.Begin);
                }
                catch
                {
                    // A serialization failure drops just this event; the rest of the batch still
                    // goes out.
                    writer.Dispose();
                    stream.Dispose();
                    continue;
                }

                // The partition key is the event's own UUID, so one batch may span several shards.
                recordsEntries.Add(new PutRecordsRequestEntry
                {
                    Data = stream,
                    PartitionKey = data.UUID
                });
            }

            // Any failure creating the client or uploading is swallowed here, so the caller sees
            // success.
            try
            {
                var client = GetClient(credentialTuple.Item1, credentialTuple.Item2);
                PutRecordsRequest recordsRequest = new PutRecordsRequest
                {
                    StreamName = credentialTuple.Item1.StreamName,
                    Records = recordsEntries
                };

                optionAction?.Invoke(recordsRequest);

                await client.PutRecordsAsync(recordsRequest, this._releaseCts.Token);
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs whether or not the upload succeeded, releasing every stream created in the
                // loop.
                foreach (PutRecordsRequestEntry entry in recordsEntries)
                {
                    entry.Data?.Dispose();
                }
            }
        }

        /// <summary>
        /// Holding the lock prevents GetClient from building a new client while this one is being
        /// disposed.
        /// </summary>
        public void Dispose()
        {
            lock (_lockObj)
            {
                _releaseCts.Cancel();
                _releaseCts.Dispose();
                _client?.Dispose();
                // Only providers that implement IDisposable are disposed.
                if (_credProvider is IDisposable)
                    ((IDisposable)_credProvider).Dispose();
            }
        }

        /// <summary>
        /// Returns the cached client, first disposing it when hasChanged says the credential is
        /// new, so later calls use the fresh keys.
        /// </summary>
        private AmazonKinesisClient GetClient(KinesisCredential credential, bool hasChanged)
        {
            lock (_lockObj)
            {
                if (_client != null && hasChanged)
                {
                    _client.Dispose();
                    _client = null;
                }

                if (_client == null)
                {
                    // A KinesisServiceUrl installer setting, when it is a string, replaces the
                    // region endpoint with that URL.
                    _client = InstallerSettings.Get("KinesisServiceUrl") is string serviceUrl
                        ? new AmazonKinesisClient(credential.AccessKeyId, credential.SecretAccessKey, credential.SessionToken, new AmazonKinesisConfig { ServiceURL = serviceUrl })
                        : new AmazonKinesisClient(credential.AccessKeyId, credential.SecretAccessKey,
                        credential.SessionToken, credential.Endpoint);
                }
                // Returned while still under the lock; callers use it after the lock is released.
                return _client;
            }
        }

        /// <summary>
        /// Get credential and it's associated information.
        /// Sometimes user may not login, so credential's user id maybe not ture and may use this uuid.
        /// 
        /// </summary>
        /// <returns>Item1 => KinesisCredential type object, Item2 => it is a new credential or not.</returns>
        private async Task<Tuple<KinesisCredential, bool>> GetCredentialAsync(bool noAuth, string uuid, string newUserToken = null)
        {
            // These flags are decided under the lock and acted on after it, so the network call
            // runs unlocked.
            bool useNewUserToken = false;
            string userToken = null;
            // Local time is compared with Expiration below.
            var now = DateTime.Now;
            var newUserTokenGetTime = now;
            lock (_lockObj)
            {
                // A cached credential is reused while it expires more than 5 minutes from now:
                // with expiry at 10:10, a call at 10:04 reuses it and a call at 10:06 fetches a
                // new one.
                if (_kinesisCredential != null && _kinesisCredential.Expiration > now.AddMinutes(5))
                {
                    return new Tuple<KinesisCredential, bool>(_kinesisCredential, false);
                }

                //get new credentials
                else if (_userTokenExpiration < now.AddMinutes(5) || string.IsNullOrEmpty(_userToken))
                {
                    // Needed when no user token is stored or it expires within 5 minutes; the
                    // newUserToken argument then replaces it.
                    useNewUserToken = true;
                }
                else
                {
                    // Otherwise the stored token is reused for this fetch.
                    userToken = _userToken;
                } 
            }

            // Checked before the retry loop so a missing provider fails at once instead of after
            // three delays.
            if (_credProvider == null)
                throw new ApplicationException("No IIxtelinDataCredentialProvider");

            KinesisCredential newCredential = null;
            Exception getCredEx = null;
            // At most three tries.
            for (int i = 0; i < 3; i++)
            {
                // In new-token mode every try sends newUserToken, which is null unless a caller
                // passes one.
                if (useNewUserToken)
                    userToken = newUserToken;
                
                try
                {
                    newCredential = await _credProvider.GetCredentialAsync(noAuth, uuid, userToken, _releaseCts.Token);
                }
                catch (Exception e)
                {
                    // Only the last exception is kept; it becomes the inner exception if every try
                    // fails.
                    getCredEx = e;
                }

                // A non-null result ends the retries at once.
                if (newCredential != null)
                    break;

                // Waits 2 s, 4 s, then 8 s after tries 0, 1 and 2; the 30 s cap is never reached
                // with three tries. Disposal cancels the wait with an exception.
                await Task.Delay(Math.Min(30 * 1000, 1000 * (int)Math.Pow(2, Math.Min(5, i + 1))), _releaseCts.Token);
            }

            // If the provider returned null without throwing, the inner exception here is null.
            if (newCredential == null)
            {
                throw new IxtelinBigDataException("GetCredentialFromServerAsync failed.", getCredEx);
            }

            lock (_lockObj)
            {
                // The token used is stored with a 24-hour lifetime counted from when this refresh
                // began.
                if (useNewUserToken)
                {
                    _userToken = userToken;
                    _userTokenExpiration = newUserTokenGetTime.AddHours(24);
                }

                // The newest fetch replaces the cache; two callers refreshing at once both fetch,
                // and whichever finishes last is kept.
                _kinesisCredential = newCredential;
            }
            // Item2 true makes the caller's GetClient rebuild the Kinesis client.
            return new Tuple<KinesisCredential, bool>(newCredential, true);
        }

        /// <summary>
        /// Computed once per instance; null means not yet computed.
        /// </summary>
        string _defaultDeviceFingerPrint;
        private string GetDefaultDeviceFingerPrint()
        {
            if (_defaultDeviceFingerPrint == null)
            {
                try
                {
                    _defaultDeviceFingerPrint = DeviceFingerPrintHelper.GetDeviceFingerPrint();
                }
                catch
                {
                    // On failure an empty string is cached, so the lookup is not retried for this
                    // instance.
                    _defaultDeviceFingerPrint = string.Empty;
                }

            }
            return _defaultDeviceFingerPrint;
        }

        string _defaultSessionId;

        /// <summary>
        /// Generated on first use and then fixed for the life of the client.
        /// </summary>
        public string GetDefaultSessionID()
        {
            if (_defaultSessionId == null)
            {
                _defaultSessionId = Guid.NewGuid().ToString("N");
            }
            return _defaultSessionId;
        }

        /// <summary>
        /// Subtracts a fixed tick offset from the current UTC ticks and divides by 1e7 ticks per
        /// second. The result is rounded to three decimals, i.e. whole milliseconds.
        /// </summary>
        public static double GetDefaultUnixTimestamp()
        {
            return Math.Round((DateTime.UtcNow.Ticks - 0x89F7FF5F7B58000L) / 1e7, 3);
        }
    }
}
