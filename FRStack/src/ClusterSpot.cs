/*
 * Builds a spot record from the raw text fields of a cluster report and gives it a mode, a colour
 * and digital/special flags. Both constructors store spotter, callsign, the trimmed comment and
 * the source, with a null source becoming empty. They parse the frequency text, divide it by 1000,
 * then ask ResolveModeMatch for a mode. ResolveModeMatch tests keyword groups against the
 * lower-cased comment. When none hits, it asks the ClusterClient singleton's spot store for a
 * match by frequency. Parse and lookup failures are swallowed, so a spot can end with frequency 0
 * and no mode or colour.
 */
using System;
using System.Diagnostics;
using Flex.Util;

public sealed class ClusterSpot
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string                  spotter             = default;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string                  callsign            = default;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private float                   frequency           = default;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string                  comment             = default;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private DateTime                timestamp           = default;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string                  mode                = default;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string                  color               = default;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string                  source              = default;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool                    isdigital           = default;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool                    isspecial           = default;

    /// <summary>
    /// Stamps the spot with the current UTC time, since no reported time is given.
    /// </summary>
    public ClusterSpot(string spotterName, string spotCallsign, string spotFrequency, string spotComment, string spotSource)
    {
        SetSpotter(spotterName);
        SetCallsign(spotCallsign);
        SetComment(spotComment?.Trim());
        SetTimestamp(DateTime.UtcNow);
        SetSource(spotSource ?? string.Empty);

        try
        {
            float                   parsed              = 0f;

            // On a failed parse the frequency stays 0, and mode resolution still runs with 0 and
            // the comment.
            if (StringHelper.TryParseFloat(spotFrequency, out parsed, false))
            {
                SetFrequency(parsed / 1000f);
            }

            SpotStore.ModeMatch     match               = ResolveModeMatch(GetFrequency(), GetComment());

            if (match != null)
            {
                SetIsDigital(match.isdigital);
                SetIsSpecial(match.isspecial);
                // The mode is stored lower-cased, so DIGU from the keyword groups is kept as digu.
                SetMode(match.mode?.ToLower());
                SetColor(match.scolor);
            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// Takes the spot's time as text; an unreadable time falls back to the current UTC time.
    /// </summary>
    public ClusterSpot(string spotterName, string spotCallsign, string spotFrequency, string spotComment, string spotTime, string spotSource)
    {
        SetSpotter(spotterName);
        SetCallsign(spotCallsign);
        SetComment(spotComment?.Trim());
        SetSource(spotSource ?? string.Empty);

        try
        {
            DateTime                parsedtime;

            // A general parse is tried first, then an exact parse with a fixed format taken from
            // the string table. The exact parse throws on a mismatch, and the catch turns that
            // into the current UTC time.
            if (!DateTime.TryParse(spotTime, out parsedtime))
            {
                DateTime            exacttime           = DateTime.ParseExact(spotTime, StringTable.GetString(-648290282), null);
                SetTimestamp(exacttime.ToUniversalTime());
            }
            else
            {
                // ToUniversalTime treats a parsed time of unspecified kind as local time.
                SetTimestamp(parsedtime.ToUniversalTime());
            }
        }
        catch
        {
            SetTimestamp(DateTime.UtcNow);
        }

        try
        {
            float                   parsed              = 0f;

            if (StringHelper.TryParseFloat(spotFrequency, out parsed, false))
            {
                SetFrequency(parsed / 1000f);
            }

            SpotStore.ModeMatch     match               = ResolveModeMatch(GetFrequency(), GetComment());

            if (match != null)
            {
                SetIsDigital(match.isdigital);
                SetIsSpecial(match.isspecial);
                SetMode(match.mode?.ToLower());
                SetColor(match.scolor);
            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// Returns a match built from the comment when a keyword group hits; otherwise returns the spot
    /// store's match for the frequency, which may be null. Groups are tested in order and the first
    /// hit wins, so a comment fitting the first group is never tagged RTTY.
    /// </summary>
    public static SpotStore.ModeMatch ResolveModeMatch(float spotFrequency, string spotComment)
    {
        string                      modenote            = null;
        bool                        digitalnote         = false;
        bool                        specialnote         = false;

        if (!string.IsNullOrEmpty(spotComment))
        {
            // Every keyword test runs against this lower-cased copy.
            string                  lowerComment        = spotComment.ToLower();

            if (lowerComment.Contains(StringTable.GetString(-648290242)) ||
                lowerComment.Contains(StringTable.GetString(-648290252)) ||
                lowerComment.Contains(StringTable.GetString(-648290262)) ||
                lowerComment.Contains(StringTable.GetString(-648290272)) ||
                lowerComment.Contains(StringTable.GetString(-648288298)) ||
                lowerComment.Contains(StringTable.GetString(-648288309)))
            {
                modenote                                = "DIGU";
                digitalnote                             = true;
                specialnote                             = true;
            }
            else if (lowerComment.Contains(StringTable.GetString(-648288257)))
            {
                modenote                                = "RTTY";
                specialnote                             = true;
            }
            else if (lowerComment.EndsWith(StringTable.GetString(-648288268)) ||
                     lowerComment.StartsWith(StringTable.GetString(-648288278)) ||
                     lowerComment.Contains(StringTable.GetString(-648288288)) ||
                     lowerComment.Contains(StringTable.GetString(-648288363)))
            {
                modenote                                = StringTable.GetString(-648328715);
                specialnote                             = true;
            }
            else if (lowerComment.EndsWith(StringTable.GetString(-648288375)) ||
                     lowerComment.StartsWith(StringTable.GetString(-648288321)) ||
                     lowerComment.Contains(StringTable.GetString(-648288331)))
            {
                // The last group sets a mode but leaves both the digital and special flags false.
                modenote                                = StringTable.GetString(-648327513);
            }
        }

        SpotStore.ModeMatch         result              = null;

        if (modenote == null)
        {
            result                                      = ClusterClient.GetInstance().GetSpotStore().FindByFrequency(spotFrequency);
        }
        else
        {
            // A keyword match takes its colour from the spot store by mode, but its mode and flags
            // from the groups above.
            string                  modecolor           = ClusterClient.GetInstance().GetSpotStore().GetModeColor(modenote);

            result                                      = new SpotStore.ModeMatch()
            {
                mode                                    = modenote,
                scolor                                  = modecolor,
                isdigital                               = digitalnote,
                isspecial                               = specialnote
            };
        }

        return result;
    }
    public string GetSpotter()
    {
        return spotter;
    }
    public void SetSpotter(string value)
    {
        spotter = value;
    }
    public string GetCallsign()
    {
        return callsign;
    }
    public void SetCallsign(string value)
    {
        callsign = value;
    }
    public float GetFrequency()
    {
        return frequency;
    }
    public void SetFrequency(float value)
    {
        frequency = value;
    }
    public string GetComment()
    {
        return comment;
    }
    public void SetComment(string value)
    {
        comment = value;
    }
    public DateTime GetTimestamp()
    {
        return timestamp;
    }
    public void SetTimestamp(DateTime value)
    {
        timestamp = value;
    }
    public string GetMode()
    {
        return mode;
    }
    public void SetMode(string value)
    {
        mode = value;
    }
    public string GetColor()
    {
        return color;
    }
    public void SetColor(string value)
    {
        color = value;
    }
    public string GetSource()
    {
        return source;
    }
    public void SetSource(string value)
    {
        source = value;
    }
    public bool GetIsDigital()
    {
        return isdigital;
    }
    public void SetIsDigital(bool value)
    {
        isdigital = value;
    }
    public bool GetIsSpecial()
    {
        return isspecial;
    }
    public void SetIsSpecial(bool value)
    {
        isspecial = value;
    }
}
