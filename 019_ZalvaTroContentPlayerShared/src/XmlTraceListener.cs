/*
 * Writes trace output as an XML file: one output element per call, under a traceOutput root opened
 * in the constructor and closed in Dispose. Every Write, WriteLine and Fail overload goes through
 * WriteElement, which records a failure flag and the time of day and then flushes at once.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Schema;

namespace ZalvaTro.ContentPlayerShared
{
    public class XmlTraceListener : TraceListener
    {
        private XmlTextWriter xmlWriter;
        public XmlTraceListener(string fileName)
        {
            // FileMode.Create truncates an existing file, and FileShare.Read lets other processes
            // read the log while it is open.
            Stream outputStream = File.Open(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
            xmlWriter= new XmlTextWriter(outputStream, Encoding.Default);
            xmlWriter.Formatting = System.Xml.Formatting.Indented;
            xmlWriter.Indentation=4;
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("traceOutput");
        }


        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // Calls this class's own parameterless Dispose, which closes the root element and the
            // writer.
            Dispose();
        }

        public override void Fail(string message)
        {
            WriteElement(message,"",true);
        }
        public override void Fail(string message, string detailMessage)
        {
            WriteElement(message,detailMessage,true);
        }

        public override void Write(string message)
        {
            WriteElement(message,"",false);
        }
        public override void Write(object o)
        {
            // A null object is written as an empty message.
            WriteElement(o==null?"":o.ToString(),"",false);
        }
        public override void Write(object o, string category)
        {
            WriteElement(o==null?"":o.ToString(),category,false);
        }
        public override void Write(string message, string category)
        {
            WriteElement(message,category,false);
        }

        public override void WriteLine(string message)
        {
            // WriteLine adds no line break; it produces the same element as Write.
            WriteElement(message,"",false);
        }
        public override void WriteLine(string message, string category)
        {
            WriteElement(message,category,false);
        }

        public override void WriteLine(object o)
        {
            WriteElement(o==null?"":o.ToString(),"",false);
        }
        public override void WriteLine(object o, string category)
        {
            WriteElement(o==null?"":o.ToString(),category,false);
        }

        private void WriteElement(string message, string extraInfo, bool isFailure)
        {
            xmlWriter.WriteStartElement("output");
            xmlWriter.WriteAttributeString("failure", isFailure.ToString());
            xmlWriter.WriteAttributeString("time", DateTime.Now.TimeOfDay.ToString());
            // For failures the second argument is stored as detailMessage; for other entries it is
            // stored as category.
            if (isFailure)
            {
                xmlWriter.WriteAttributeString("message", message);
                xmlWriter.WriteAttributeString("detailMessage", extraInfo);
            }
            else
            {
                xmlWriter.WriteAttributeString("category", extraInfo);
                xmlWriter.WriteAttributeString("message", message);

            }
            xmlWriter.WriteEndElement();
            // Flushing after each element keeps every entry so far in the file, though the file is
            // not well-formed XML until Dispose closes the root.
            xmlWriter.Flush();
        }

        public void Dispose() {
            if (xmlWriter!=null){
                xmlWriter.WriteEndElement();
                xmlWriter.Close();
                // Clearing the field makes a second Dispose do nothing; any write after it would
                // find xmlWriter null.
                xmlWriter = null;
            }
        }


    }
}
