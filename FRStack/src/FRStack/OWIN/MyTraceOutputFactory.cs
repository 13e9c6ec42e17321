/*
 * Gives OWIN hosting a trace writer that discards all output.
 */
using System.IO;
using Microsoft.Owin.Hosting.Tracing;

namespace FRStack.OWIN
{
    public class MyTraceOutputFactory : ITraceOutputFactory
    {
        public MyTraceOutputFactory()
        {

        }

        /// <summary>
        /// The outputFile argument is ignored, and no file is created or opened.
        /// </summary>
        public TextWriter Create(string outputFile)
        {
            var textWriter = TextWriter.Null;
            return textWriter;
        }
    }
}
