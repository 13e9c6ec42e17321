/*
 * Manages the radio's TNF list through a Web API GET endpoint. Get picks a slice: by letter within
 * the bound GUI client, otherwise by a one-character index, otherwise the active slice. It hands
 * that slice to GetWorker, which returns the list, requests a new TNF, or closes one by ID.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using Flex.Smoothlake.FlexLib;
using System.Diagnostics;

namespace FRStack.OWIN
{
  public class TNFController : ApiController
  {
    public TNFController()
    {
    }

    private string retFunc(string id, string param, string letter, string retval)
    {
      if ((FRStackController.restLog?.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose)
      {
        FRStackController.restLog.TraceEvent(TraceEventType.Verbose, 105, StringTable.GetString(-648334008), DateTime.Now.ToString(StringTable.GetString(-648335467)), letter ?? StringTable.GetString(-648335482), id, param ?? string.Empty, retval ?? StringTable.GetString(-648335426));
      }
      return retval;
    }

    [HttpGet]
    public object Get(string id, string param = null, string letter = null, string index = null)
    {
      if (!WebAppHost.AllowIP(RequestContext))
      {
        throw new UnauthorizedAccessException();
      }

      Radio fradio = WebAppHost.GlobalRadio;

      if (fradio != null && !string.IsNullOrEmpty(id))
      {
        // The letter path needs a single character and a BoundClientID; if its lookup fails, it
        // does not fall back to index or the active slice but goes to the not-found reply.
        if(!string.IsNullOrEmpty(letter) && letter.Length==1
          && !string.IsNullOrEmpty(fradio.BoundClientID))
        {
          var guic = fradio.FindGUIClientByClientID(fradio.BoundClientID);
          if(guic != null)
          {
            var slc = fradio.FindSliceByLetter(letter.ToUpper(), guic.ClientHandle);
            if(slc != null)
              return GetWorker(fradio, slc, id, param);
          }
        }
        else
        {
          if(!string.IsNullOrEmpty(index) && index.Length == 1)
          {
            // A one-character index limits lookups to slices 0 to 9.
            var slc = fradio.FindSliceByIndex(Convert.ToInt32(index));
            if(slc != null)
              return GetWorker(fradio, slc, id, param);
          }
          else
          {
            if(fradio.ActiveSlice != null)
            {
              var slc = fradio.ActiveSlice;
              return GetWorker(fradio, slc, id, param);
            }
          }
        }
        return retFunc(id, param, letter, StringTable.GetString(-648336648));
      }

      return retFunc(id, param, letter, string.Empty);
    }

    protected object GetWorker(Radio fradio, Slice s, string id, string param)
    {
      switch(id.ToUpper())
      {
        case "INSTANCE":
        {
          return fradio.TNFList;
        }

        case "CREATE":
        {
          if (!string.IsNullOrEmpty(param))
          {
            // Values from -15000 to 15000 are offsets from the slice: Freq 14.2 with 1500 gives
            // 14.2015. Values above 15000 are absolute: 14200000 gives 14.2. Values below -15000
            // request nothing.
            var f = int.Parse(param);
            if(f >= -15000 && f <= 15000)
            {
              fradio.RequestTNF(s.Freq + (f/1e6), s.Panadapter.StreamID);
            }
            else
            {
              if (f > 15000)
                fradio.RequestTNF(f / 1e6, s.Panadapter.StreamID);
            }
          }

                    // Reports the slice letter and index through a string-table format.
                    return retFunc(id, param, s?.Letter, string.Format(StringTable.GetString(-648336622), s.Letter, s.Index));
        }

        case var _ when id.ToUpper() == StringTable.GetString(-648334050):
        {
          if (!string.IsNullOrEmpty(param))
          {
            // param is read as an unsigned TNF ID; an ID not in TNFList closes nothing.
            var id32 = Convert.ToUInt32(param);
            var tnf = fradio.TNFList.Find(a => a.ID == id32);
            if(tnf != null)
            {
              tnf.Close();
            }
          }

          return retFunc(id, param, s?.Letter, string.Format(StringTable.GetString(-648336622), s.Letter, s.Index));
        }

        default:
        {
          // Unknown ids get a fixed string-table reply.
          return retFunc(id, param, s?.Letter, StringTable.GetString(-648335416));
        }
      }
    }
  }
}
