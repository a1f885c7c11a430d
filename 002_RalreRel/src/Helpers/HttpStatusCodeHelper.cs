/*
 * Extension methods that classify HTTP status codes and turn failures into localised messages; 429
 * is declared as a const so it can serve as a case label in the switch.
 */
using CallaDex;
using System.Net;

namespace RalreRel.Helpers
{
    public static class HttpStatusCodeHelper
    {
        public const HttpStatusCode HttpStatusCodeTooManyRequest = (HttpStatusCode)429;

        public static bool IsSuccessStatusCode(this HttpStatusCode parCode)
        {
            // Inclusive 200 to 299 range, so 204 or 206 also count as success here.
            return (int)parCode >= (int)HttpStatusCode.OK
                && (int)parCode <= 299;
        }
        public static bool IsUploadFileSuccess(this HttpStatusCode parCode)
        {
            // Returns true for every code other than 204, 205 and 206, whatever its class; it does
            // not consult IsSuccessStatusCode.
            return (HttpStatusCode.PartialContent != parCode
                && HttpStatusCode.ResetContent != parCode
                && HttpStatusCode.NoContent != parCode);

        }

        public static string TranslateHttpResultCode(this HttpStatusCode parCode)
        {
            if (IsSuccessStatusCode(parCode))
            {
                // Success codes yield an empty string instead of a formatted message.
                return string.Empty;
            }

            string format = Localisation.ErrorFormat;

            string textCode = string.Empty;
            switch (parCode)
            {
                case HttpStatusCode.Unauthorized:
                    textCode = Localisation.ErrorUnauthorized;
                    break;
                case HttpStatusCode.InternalServerError:
                    textCode = Localisation.ErrorServerError;
                    break;
                case HttpStatusCode.RequestTimeout:
                case HttpStatusCode.ServiceUnavailable:
                    textCode = Localisation.ErrorNoConnectionToTheServer;
                    break;
                case HttpStatusCodeTooManyRequest:
                    textCode = Localisation.ErrorTooManyRequest;
                    break;
                case HttpStatusCode.NotAcceptable:
                    textCode = Localisation.ErrorParsingData;
                    break;
                default:
                    textCode = Localisation.ErrorGenericError;
                    break;
            }


            // The format receives the localised text as {0} and the numeric code as {1}; for
            // example 408 and 503 both use the no-connection text with their own number, and an
            // unlisted code such as 404 gets the generic text.
            return string.Format(format,textCode,(int)parCode);
        }
    }
}
