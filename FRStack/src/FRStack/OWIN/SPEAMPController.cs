/*
 * Serves a Web API GET endpoint for the SPE amplifier, and acts only when id is non-empty and
 * SPEAmplifier reports it is configured. If param equals one particular table string, id is first
 * mapped to an ActionList command. That command is sent through RadioHotkeyHelper and awaited
 * before any status is read. Then, if the amplifier instance is valid, the same id picks a status
 * field to render as text, or the whole instance for one id. Text results pass through retFunc for
 * verbose tracing.
 */
using FRStack.SPE;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Filters;
using System.Web.Http.Controllers;

#pragma warning disable

namespace FRStack.OWIN
{
	
	public class SPEAMPController : ApiController
	{

		/// <summary>
		/// Works like the memory controller's tracer but logs event id 103; it returns retval
		/// unchanged.
		/// </summary>
		private string retFunc(string id, string param, string retval = null)
		{
			if (FRStackController.restLog?.Switch.Level.HasFlag(System.Diagnostics.SourceLevels.Verbose) == true)
			{
				FRStackController.restLog.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 103, StringTable.GetString(-648333548), DateTime.Now.ToString(StringTable.GetString(-648335467)),
					id, param ?? string.Empty, retval ?? StringTable.GetString(-648335426));
			}
			return retval;
		}

		// GET api/<controller>
		[HttpGet]
		public async Task<object> Get(string id, string param =  null)
		{
			if (!WebAppHost.AllowIP(RequestContext)) throw new UnauthorizedAccessException();
			// With no id or no configured amplifier, everything is skipped and a fixed table
			// string is returned untraced.
			if (!string.IsNullOrEmpty(id) && FRStack.SPE.SPEAmplifier.IsConfigured())
			{
				if (!string.IsNullOrEmpty(param) && param == StringTable.GetString(-648327668))
				{
					// Any exception from mapping or sending the command is discarded, so the
					// status query below still runs.
					try
					{
						// If id matches no command, act stays None and nothing is sent.
						var act = ActionList.None;
						var s = id;
						if (s == StringTable.GetString(-648315204))
						{
							act = ActionList.SPEOPEN;
						}
						else if (s == StringTable.GetString(-648337104))
						{
							act = ActionList.SPECLOSE;
						}
						else if (s == StringTable.GetString(-648315226))
						{
							act = ActionList.SPEOPER;
						}
						else if (s == StringTable.GetString(-648333433))
						{
							act = ActionList.SPEANT;
						}
						else if (s == StringTable.GetString(-648315313))
						{
							act = ActionList.SPEINPUT;
						}
						else if (s == StringTable.GetString(-648315301))
						{
							act = ActionList.SPEPOWER;
						}
						else if (s == StringTable.GetString(-648315275))
						{
							act = ActionList.SPETUNE;
						}
						if (act != ActionList.None)
						{
							// Awaited so the command has been sent before the status below is
							// read.
							await RadioHotkeyHelper.SPECommandAsync(act);
						}
					}
					catch
					{
					}
				}

				// Stays empty when the instance is invalid and id is not the one that asks for the
				// whole instance.
				var retval = string.Empty;

                if (SPEAmplifier.Instance.IsValid)
                {

                    var s = id;
                    if (s == StringTable.GetString(-648315215))
                    {
                        // Returns the amplifier object itself rather than text, so this path skips
                        // retFunc tracing.
                        if (SPEAmplifier.Instance.IsValid) return SPEAmplifier.Instance;
                        retval = StringTable.GetString(-648333458);
                    }
                    else if (s == StringTable.GetString(-648315204) || s == StringTable.GetString(-648337104))
                    {
                        // Ids that map to SPEOPEN and SPECLOSE answer with Model. Unlike the model
                        // id below, Model is not defaulted to empty here when null.
                        retval = SPEAmplifier.Instance.Model;
                    }
                    else if (s == StringTable.GetString(-648315226))
                    {
                        // In standby the answer is one table string; otherwise the id's own text
                        // is echoed back.
                        retval = SPEAmplifier.Instance.Standby ? StringTable.GetString(-648335034) : StringTable.GetString(-648315226);
                    }
                    else if (s == StringTable.GetString(-648333433))
                    {
                        // An RX antenna of 0 leaves the RX part empty. Otherwise the number and
                        // the RXAntMode text are joined; for example, antenna 2 gives "2" followed
                        // by the mode's ToString.
                        var rxAnt = SPEAmplifier.Instance.RXAntenna == 0 ? string.Empty : SPEAmplifier.Instance.RXAntenna.ToString() + SPEAmplifier.Instance.RXAntMode.ToString();
                        retval = string.Format(StringTable.GetString(-648333467), rxAnt, SPEAmplifier.Instance.TXAntenna, SPEAmplifier.Instance.TXAntMode);
                    }
                    else if (s == StringTable.GetString(-648315313))
                    {
                        // Input, PowerLevel, MemoryBank and OutputPower all share this one format
                        // string.
                        retval = string.Format(StringTable.GetString(-648346605), SPEAmplifier.Instance.Input);
                    }
                    else if (s == StringTable.GetString(-648315301))
                    {
                        retval = string.Format(StringTable.GetString(-648346605), SPEAmplifier.Instance.PowerLevel);
                    }
                    else if (s == StringTable.GetString(-648322724))
                    {
                        retval = SPEAmplifier.Instance.BandStr ?? string.Empty;
                    }
                    else if (s == StringTable.GetString(-648333379))
                    {
                        // I_PA, V_PA and both SWR readings share a second format string.
                        retval = string.Format(StringTable.GetString(-648342766), SPEAmplifier.Instance.I_PA);
                    }
                    else if (s == StringTable.GetString(-648333390))
                    {
                        retval = string.Format(StringTable.GetString(-648346605), SPEAmplifier.Instance.MemoryBank);
                    }
                    else if (s == StringTable.GetString(-648333401))
                    {
                        retval = SPEAmplifier.Instance.Model ?? string.Empty;
                    }
                    else if (s == StringTable.GetString(-648333477))
                    {
                        retval = string.Format(StringTable.GetString(-648346605), SPEAmplifier.Instance.OutputPower);
                    }
                    else if (s == StringTable.GetString(-648333490))
                    {
                        retval = string.Format(StringTable.GetString(-648342766), SPEAmplifier.Instance.V_PA);
                    }
                    else if (s == StringTable.GetString(-648333502))
                    {
                        // The RX flag picks one of two table strings, and TX below uses the same
                        // pair.
                        retval = (SPEAmplifier.Instance.RX ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670)) ?? string.Empty;
                    }
                    else if (s == StringTable.GetString(-648321247))
                    {
                        retval = (SPEAmplifier.Instance.TX ? StringTable.GetString(-648320662) : StringTable.GetString(-648330670)) ?? string.Empty;
                    }
                    else if (s == StringTable.GetString(-648320406))
                    {
                        retval = string.Format(StringTable.GetString(-648342766), SPEAmplifier.Instance.SWR_Antenna);
                    }
                    else if (s == StringTable.GetString(-648333447))
                    {
                        retval = string.Format(StringTable.GetString(-648342766), SPEAmplifier.Instance.SWR_ATU);
                    }
                    else if (s == StringTable.GetString(-648315275))
                    {
                        // The id that maps to SPETUNE answers with an empty string.
                        retval = string.Empty;
                    }
                    else
                    {
                        // Ids not listed here get a table string instead of an empty answer.
                        retval = StringTable.GetString(-648335416);
                    }
                } else if(id == StringTable.GetString(-648315215)) retval = StringTable.GetString(-648333458);

                // Each text answer, including the invalid-instance case, is traced here before
                // being returned.
                return retFunc(id, param, retval);
            }

			return StringTable.GetString(-648336648);
		}
    }
}
