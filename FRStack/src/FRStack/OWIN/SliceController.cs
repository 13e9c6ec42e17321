/*
 * Exposes HTTP GET endpoints that each pick one slice of the shared global radio and pass it, with
 * the request's id and param, to the inherited GetWorker, which does the actual work. The lettered
 * endpoints differ only in the StringTable letter they give getSlice, which searches just the
 * slices of the GUI client the radio is bound to. The transmit endpoint takes the radio's transmit
 * slice instead. Every endpoint checks the caller's address through WebAppHost.AllowIP first. It
 * then returns the worker's result, "undefined" when no slice is found, or an empty string when
 * there is no radio or no id.
 */
using Flex.Smoothlake.FlexLib;
using System;
using System.Threading.Tasks;
using System.Web.Http;

namespace FRStack.OWIN
{
    /// <summary>
    /// the API controller
    /// </summary>
    public class SliceController : ActiveSliceController
    {
        /// <summary>
        /// The same pattern repeats in each lettered endpoint below, so a change to the checks or
        /// return values here has to be copied to all of them and to the transmit endpoint.
        /// </summary>
        [HttpGet]
        public async Task<object> GetSliceWorkerOne(string id, string param = null)
        {
            // The address check runs before the radio is read, so a refused caller gets an
            // exception and never reaches slice lookup or GetWorker.
            if (!WebAppHost.AllowIP(RequestContext))
                throw new UnauthorizedAccessException();

            Radio fradio = WebAppHost.GlobalRadio;

            // A missing radio or an empty id gives an empty string, which a client can tell apart
            // from "undefined", meaning the radio and id were present but no slice matched.
            if (fradio != null && !string.IsNullOrEmpty(id))
            {
                // The looked-up letter is the only argument that differs between the lettered
                // endpoints; id and param are passed along but getSlice does not use them in the
                // search.
                Slice s = getSlice(fradio, id, param, StringTable.GetString(-648321371));

                // GetWorker is awaited only when a slice was found; otherwise the literal
                // "undefined" is returned as the result object.
                return s != null ? await GetWorker(fradio, s, id, param) : ("undefined");
            }

            return string.Empty;
        }

        [HttpGet]
        public async Task<object> GetSliceWorkerTwo(string id, string param = null)
        {
            if (!WebAppHost.AllowIP(RequestContext))
                throw new UnauthorizedAccessException();

            Radio fradio = WebAppHost.GlobalRadio;

            if (fradio != null && !string.IsNullOrEmpty(id))
            {
                Slice s = getSlice(fradio, id, param, StringTable.GetString(-648321443));

                return s != null ? await GetWorker(fradio, s, id, param) : ("undefined");
            }

            return string.Empty;
        }

        [HttpGet]
        public async Task<object> GetSliceWorkerThree(string id, string param = null)
        {
            if (!WebAppHost.AllowIP(RequestContext))
                throw new UnauthorizedAccessException();

            Radio fradio = WebAppHost.GlobalRadio;

            if (fradio != null && !string.IsNullOrEmpty(id))
            {
                Slice s = getSlice(fradio, id, param, StringTable.GetString(-648336559));

                return s != null ? await GetWorker(fradio, s, id, param) : ("undefined");
            }

            return string.Empty;
        }

        [HttpGet]
        public async Task<object> GetSliceWorkerFour(string id, string param = null)
        {
            if (!WebAppHost.AllowIP(RequestContext))
                throw new UnauthorizedAccessException();

            Radio fradio = WebAppHost.GlobalRadio;

            if (fradio != null && !string.IsNullOrEmpty(id))
            {
                Slice s = getSlice(fradio, id, param, StringTable.GetString(-648336576));

                return s != null ? await GetWorker(fradio, s, id, param) : ("undefined");
            }

            return string.Empty;
        }

        [HttpGet]
        public async Task<object> GetSliceWorkerFive(string id, string param = null)
        {
            if (!WebAppHost.AllowIP(RequestContext))
                throw new UnauthorizedAccessException();

            Radio fradio = WebAppHost.GlobalRadio;

            if (fradio != null && !string.IsNullOrEmpty(id))
            {
                Slice s = getSlice(fradio, id, param, StringTable.GetString(-648336520));

                return s != null ? await GetWorker(fradio, s, id, param) : ("undefined");
            }

            return string.Empty;
        }

        [HttpGet]
        public async Task<object> GetSliceWorkerSix(string id, string param = null)
        {
            if (!WebAppHost.AllowIP(RequestContext))
                throw new UnauthorizedAccessException();

            Radio fradio = WebAppHost.GlobalRadio;

            if (fradio != null && !string.IsNullOrEmpty(id))
            {
                Slice s = getSlice(fradio, id, param, StringTable.GetString(-648336528));

                return s != null ? await GetWorker(fradio, s, id, param) : ("undefined");
            }

            return string.Empty;
        }

        [HttpGet]
        public async Task<object> GetSliceWorkerSeven(string id, string param = null)
        {
            if (!WebAppHost.AllowIP(RequestContext))
                throw new UnauthorizedAccessException();

            Radio fradio = WebAppHost.GlobalRadio;

            if (fradio != null && !string.IsNullOrEmpty(id))
            {
                Slice s = getSlice(fradio, id, param, StringTable.GetString(-648316593));

                return s != null ? await GetWorker(fradio, s, id, param) : ("undefined");
            }

            return string.Empty;
        }

        [HttpGet]
        public async Task<object> GetSliceWorkerEight(string id, string param = null)
        {
            if (!WebAppHost.AllowIP(RequestContext))
                throw new UnauthorizedAccessException();

            Radio fradio = WebAppHost.GlobalRadio;

            if (fradio != null && !string.IsNullOrEmpty(id))
            {
                Slice s = getSlice(fradio, id, param, StringTable.GetString(-648336536));

                return s != null ? await GetWorker(fradio, s, id, param) : ("undefined");
            }

            return string.Empty;
        }

        [HttpGet]
        public async Task<object> GetTransmitSliceWorker(string id, string param = null)
        {
            if (!WebAppHost.AllowIP(RequestContext))
                throw new UnauthorizedAccessException();

            Radio fradio = WebAppHost.GlobalRadio;

            if (fradio != null && !string.IsNullOrEmpty(id))
            {
                // Unlike getSlice, this lookup does not need a bound client, so it can return a
                // slice even when the bound-client path would return null.
                Slice s = fradio.TransmitSlice;

                return s != null ? await GetWorker(fradio, s, id, param) : ("undefined");
            }

            return string.Empty;
        }

        #region procs

        /// <summary>
        /// Returns null in three cases: the radio has no bound client id, no GUI client matches
        /// that id, or the letter search finds nothing. For example, an unbound radio makes every
        /// lettered endpoint answer "undefined".
        /// </summary>
        protected Slice getSlice(Radio fradio, string id, string param, string letter)
        {
            if (!string.IsNullOrEmpty(fradio.BoundClientID))
            {
                GUIClient gcBound = fradio.FindGUIClientByClientID(fradio.BoundClientID);
                if (gcBound != null)
                {
                    // The bound client's handle is passed with the letter, so the search is scoped
                    // to that client rather than to every slice on the radio.
                    Slice s = fradio.FindSliceByLetter(letter, gcBound.ClientHandle);
                    return s;
                }
            }

            return null;
        }

        #endregion
    }
}
