/*
 * Serves a Web API GET endpoint for the radio's memory channels. The id picks a command and param
 * holds either a listing format or a memory index. Listing returns the radio's MemoryList, either
 * whole or projected to anonymous objects. Other commands select or remove a memory by Index, or
 * queue a new memory built from one of the main window's working frequencies on the UI thread.
 * Action paths end in retFunc, which traces the call when verbose REST logging is on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Flex.Smoothlake.FlexLib;
using FRStack.SPE;
using FRStack.Model;
using Flex.Util;
using System.Windows;
using System.Windows.Threading;

#pragma warning disable

namespace FRStack.OWIN
{
	public class RadioMemController : ApiController
	{

		/// <summary>
		/// Logs verbose trace event 100 with a timestamp, the id, the param and the result. A null
		/// result is logged as table text. Returns retval unchanged so callers can return through
		/// it.
		/// </summary>
		private string retFunc(string id, string param, string retval = null)
		{
			// The null-conditional gives null when there is no log, and comparing with true treats
			// that as not verbose.
			if (FRStackController.restLog?.Switch.Level.HasFlag(System.Diagnostics.SourceLevels.Verbose) == true)
			{
				FRStackController.restLog.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 100, StringTable.GetString(-648333376), DateTime.Now.ToString(StringTable.GetString(-648335467)),
					id, param ?? string.Empty, retval ?? StringTable.GetString(-648335426));
			}
			return retval;
		}
		
		// GET api/<controller>
		[HttpGet]
		public object Get(string id, [FromUri]string param =  null)
		{
			// Callers whose address WebAppHost rejects get an exception before any radio state is
			// read.
			if (!WebAppHost.AllowIP(RequestContext)) throw new UnauthorizedAccessException();
			var Radio = WebAppHost.GlobalRadio;
            if(Radio != null && !string.IsNullOrEmpty(id))
            {
                // Only id is upper-cased before matching; param is compared exactly as sent.
                var cmd = id.ToUpper();
                if (cmd == StringTable.GetString(-648315215))
                {
                    var memoryList = Radio.MemoryList;
                    if (!string.IsNullOrEmpty(param))
                    {
                        if (param == StringTable.GetString(-648327668))
                        {
                            var ret = memoryList.Select(a => new { index = a.Index, name = a.Name, freq = a.Freq, mode = a.Mode }).ToList();
                            return ret;
                        }
                        else if (param == StringTable.GetString(-648327716))
                        {
                            var ret = memoryList.Select(a => new { index = a.Index, name = a.Name }).ToList();
                            return ret;
                        }
                    }
                    // With no param, or one matching neither format, the full memory objects go to
                    // the serializer.
                    return memoryList;
                }
                else if (cmd == StringTable.GetString(-648333409))
                {
                    if (!string.IsNullOrEmpty(param))
                    {
                        // Convert.ToInt32 throws on non-numeric text, and that exception escapes
                        // Get. Negative indices are ignored.
                        var index = Convert.ToInt32(param);
                        if (index >= 0)
                        {
                            // If no memory has this Index, FirstOrDefault yields null and nothing
                            // is selected.
                            Radio.MemoryList.Where(a => a.Index == index)?.FirstOrDefault()?.Select();
                        }
                    }
                }
                else if (cmd == StringTable.GetString(-648335081))
                {
                    if (!string.IsNullOrEmpty(param))
                    {
                        var index = Convert.ToInt32(param);
                        if (index >= 0)
                        {
                            Radio.MemoryList.Where(a => a.Index == index)?.FirstOrDefault()?.Remove();
                        }
                    }
                }
                else if (cmd == StringTable.GetString(-648333422))
                {
                    if(!string.IsNullOrEmpty(param))
                    {

                        var index = Convert.ToInt32(param);
                        // Only working-frequency indices 0 to 7 are acted on; for example, param
                        // "8" does nothing.
                        if (index >= 0 && index < 8)
                        {
                            // The work is posted with BeginInvoke, so Get returns before the
                            // memory is requested.
                            Application.Current.Dispatcher.BeginInvoke((Action)(() => //cross-thread access, so to do we need invoke here
                            {
                                lock (MainWindow.Instance.WorkingFreqsLock)
                                {
                                    var source = MainWindow.Instance.WorkingFreqs.Where(a => a.Index == index).FirstOrDefault();
                                    if(source != null)                                        
                                    {
                                        // The source is set, under the lock, before
                                        // Radio.RequestMemory is called.
                                        MainWindow.Instance.NewRadioMemorySource = source;
                                        Radio.RequestMemory();
                                    }
                                }
                            }));
                        }
                    }
                }

                // Action commands and unmatched commands all answer with an empty string.
                return retFunc(id, param, string.Empty);
            }
            // An empty id with a radio present gets a table string; no radio gets an empty string.
            return Radio != null ? retFunc(id, param, StringTable.GetString(-648335416)) : retFunc(id, param, string.Empty); 
		}
	}
}
