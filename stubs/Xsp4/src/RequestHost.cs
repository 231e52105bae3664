// Stand-in for xsp4: the part that lives in the application's domain and runs each request
// through HttpRuntime.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using System.Web.Hosting;

namespace Xsp4
{
    public class RequestHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public Response Process(string verb, string page, string query, string[] headers, byte[] body)
        {
            WorkerRequest request = new WorkerRequest(verb, page, query, headers, body);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            request.Result.Body = request.Output.ToArray();
            return request.Result;
        }

        private class WorkerRequest : SimpleWorkerRequest
        {
            private readonly string verb;
            private readonly string[] headers;
            private readonly byte[] body;
            public readonly Response Result = new Response();
            public readonly MemoryStream Output = new MemoryStream();
            public readonly System.Threading.ManualResetEvent Done = new System.Threading.ManualResetEvent(false);

            public WorkerRequest(string verb, string page, string query, string[] headers, byte[] body)
                : base(page, query, TextWriter.Null)
            {
                this.verb = verb;
                this.headers = headers;
                this.body = body;
            }

            public override string GetHttpVerbName()
            {
                return verb;
            }

            public override string GetKnownRequestHeader(int index)
            {
                return Header(GetKnownRequestHeaderName(index));
            }

            public override string GetUnknownRequestHeader(string name)
            {
                return Header(name);
            }

            public override string[][] GetUnknownRequestHeaders()
            {
                List<string[]> unknown = new List<string[]>();
                for (int i = 0; i + 1 < headers.Length; i += 2)
                {
                    if (GetKnownRequestHeaderIndex(headers[i]) < 0)
                    {
                        unknown.Add(new string[] { headers[i], headers[i + 1] });
                    }
                }
                return unknown.ToArray();
            }

            private string Header(string name)
            {
                for (int i = 0; i + 1 < headers.Length; i += 2)
                {
                    if (string.Equals(headers[i], name, StringComparison.OrdinalIgnoreCase))
                    {
                        return headers[i + 1];
                    }
                }
                return null;
            }

            public override byte[] GetPreloadedEntityBody()
            {
                return body;
            }

            public override bool IsEntireEntityBodyIsPreloaded()
            {
                return true;
            }

            public override void SendStatus(int statusCode, string statusDescription)
            {
                Result.Status = statusCode;
            }

            public override void SendKnownResponseHeader(int index, string value)
            {
                SendUnknownResponseHeader(GetKnownResponseHeaderName(index), value);
            }

            public override void SendUnknownResponseHeader(string name, string value)
            {
                Result.Headers.Add(name);
                Result.Headers.Add(value);
            }

            public override void SendResponseFromMemory(byte[] data, int length)
            {
                Output.Write(data, 0, length);
            }

            public override void SendResponseFromFile(string filename, long offset, long length)
            {
                byte[] data = File.ReadAllBytes(filename);
                Output.Write(data, (int)offset, (int)(length < 0 ? data.Length - offset : length));
            }

            public override void EndOfRequest()
            {
                Done.Set();
            }
        }
    }
}
