/*
 * Controls a TunerGenius device from the radio API through a Web API GET endpoint. After the
 * AllowIP check, it takes the first entry of API.TunerGeniusList, or the one whose Nickname or
 * SerialNumber matches nickname ignoring case. A non-empty param then runs a connect, tune or
 * bypass command on it, and a second switch reports the connection or bypass state. getParam turns
 * param into 0, 1 or 2, which the command cases read as off, on and toggle.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web.Http;
using Flex.Smoothlake.FlexLib;
using System.Diagnostics;

namespace FRStack.OWIN
{
  public class TGXLController : ApiController
  {
    public TGXLController()
    {
    }

    private string retFunc(string id, string param, string retval)
    {
      if ((FRStackController.restLog?.Switch.Level & SourceLevels.Verbose) == SourceLevels.Verbose)
      {
        FRStackController.restLog.TraceEvent(TraceEventType.Verbose, 103, StringTable.GetString(-648333942), DateTime.Now.ToString(StringTable.GetString(-648335467)), id, param ?? string.Empty, retval ?? StringTable.GetString(-648335426));
      }
      return retval;
    }

    [System.Web.Http.HttpGet]
    public object Get(string id, string param = null, string nickname=null)
    { 
      if (!WebAppHost.AllowIP(RequestContext))
      {
        throw new UnauthorizedAccessException();
      }
      Radio fradio = WebAppHost.GlobalRadio;
      if (!string.IsNullOrEmpty(id) && API.TunerGeniusList.Count > 0)
      {
        TunerGenius theTGXL= API.TunerGeniusList[0];
		    if(!string.IsNullOrEmpty(nickname))
		    {
          // Find gives null when nothing matches, which skips both switches and returns an empty
          // string through retFunc.
          theTGXL= API.TunerGeniusList.Find(a => (string.Compare(a.Nickname, nickname, true) == 0 
          || string.Compare(a.SerialNumber, nickname, true) == 0));
      	}
        
        if (theTGXL != null && !string.IsNullOrEmpty(param))
        {
          var pollRate = Properties.Settings.Default.TgxlStatusPollRate;
          // id is upper-cased, so commands match without regard to case.
          switch (id.ToUpper())
          {
            case "CONNECT":
              // The Connected checks keep a connect or disconnect from being repeated; 2 toggles.
              switch (getParam(param))
              {
                case 1:
                  if (!theTGXL.Connected)
                    theTGXL.Connect(pollRate);
                  break;
                case 0:
                  if (theTGXL.Connected)
                    theTGXL.Disconnect();
                  break;
                default:
                  if (!theTGXL.Connected)
                    theTGXL.Connect(pollRate);
                  else
                    theTGXL.Disconnect();
                  break;
              }
              break;
            case "DISCONNECT":
              if (theTGXL.Connected)
                theTGXL.Disconnect();
              break;
            // Auto-tune starts only with a radio present, TXTune off, not transmitting and
            // TuneState at TuneState0; the broadcast and the TuneState change come before
            // StartAutoTune.
            case var _ when id.ToUpper() == StringTable.GetString(-648315275):
              if (fradio != null && !fradio.TXTune)
              {
                if (fradio.InterlockState == InterlockState.Transmitting)
                  break;

                if (ConfigStore.Instance.TuneState == ConfigStore.tuneCommand.TuneState0)
                {
                  ConfigStore.Instance.BroadcastMessage(fradio, StringTable.GetString(-648333907));
                  ConfigStore.Instance.TuneState = ConfigStore.tuneCommand.FRStackSetTuneOn;
                  theTGXL.StartAutoTune();
                }
              }

              break;
            case var _ when id.ToUpper() == StringTable.GetString(-648318757):
              // Bypass can only be toggled, so each case decides whether one toggle is needed;
              // here 1 leaves bypass and 0 enters it, the reverse of SETBYPASS.
              switch (getParam(param))
              {
                case 1:
                  if(theTGXL.Bypass)
                    theTGXL.ToggleBypass();
                  break;
                case 0:
                  if (!theTGXL.Bypass)
                    theTGXL.ToggleBypass();
                  break;
                default:
                  theTGXL.ToggleBypass();
                  break;
              }
              break;
            case "SETBYPASS":
              switch (getParam(param))
              {
                case 1:
                  if (!theTGXL.Bypass)
                    theTGXL.ToggleBypass();
                  break;
                case 0:
                  if (theTGXL.Bypass)
                    theTGXL.ToggleBypass();
                  break;
                default:
                  theTGXL.ToggleBypass();
                  break;
              }
              break;
          }
        }

			  var retstr = string.Empty;
        if (theTGXL != null)
        {
			  // INSTANCE returns the TunerGenius object itself; ids not listed return an empty
			  // string.
			  switch(id.ToUpper())
			  {
              case "INSTANCE":
                  return theTGXL;
              case "CONNECT":
              case "DISCONNECT":
				if(theTGXL.Connected)
          retstr = theTGXL.Nickname;
				break;
			  	case var _ when id.ToUpper() == StringTable.GetString(-648318757):
			  	case "SETBYPASS":
					retstr = theTGXL.Bypass ? "SetBypass" : StringTable.GetString(-648318757);
			  		break;
			  }
        }
        return retFunc(id, param, retstr);
      }

      return StringTable.GetString(-648336648);
    }
	
	/// <summary>
	/// Integers 0 to 2 return as they are and other integers give 2 (e.g. "5" or "-1");
	/// "true"/"false" give 1/0; two string-table words give 1 and 2; anything else gives 0.
	/// </summary>
	private int getParam(string param)
	{
		try {
		int r=0;
		if(int.TryParse(param, out r))
			return (r >= 0 && r <= 2) ? r : 2;
		bool b=false;
		if(bool.TryParse(param, out b))
			return b ? 1 : 0;
		if(string.Compare(param, StringTable.GetString(-648337250), true) == 0) return 1;
		if(string.Compare(param, StringTable.GetString(-648333995), true) == 0) return 2;
		}catch {}
		return 0;
	}
  }
}
