using System;

namespace ZalvaTro.WebServicesShared
{
    public static class AuthLoggerUtils
    {
        public static void LogRequest(RequestAttribute request, string company, string userName, bool success)
        {
            userName = string.IsNullOrWhiteSpace(company) ? userName : company + "\\" + userName;
            LogRequest(request, userName, success);
        }

        public static void LogRequest(RequestAttribute request, string userName, bool success)
        {
            if (Logging.Logger.IsInfoEnabled)
            {
                // Any exception while building or writing the line, such as one from a null
                // request, is logged as an error and not thrown.
                try
                {
                    string result = success ? "success" : "failure";
                    string line = $" | {request.HostName} | {userName} | {request.IdentityName} | {request.IpAddress} | {request.Url} | {result}";
                    Logging.Logger.Info(line);
                }
                catch (Exception ex)
                {
                    Logging.Logger.Error("Unexpected error in AuthLoggerUtils.LogRequest.", ex);
                }
            }
        }
    }
}
