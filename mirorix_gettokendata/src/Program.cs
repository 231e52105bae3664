/*
 * Writes the token serial number from TokenHelper to standard output, with no trailing newline.
 */
using LorlaVex.Licensing.Client.Verification.Helpers;
using System;

namespace mirorix_gettokendata
{
    internal class Program
    {
        static void Main(string[] args)
        {
            try
            {
                TokenHelper tokenHelper = new TokenHelper();
                Console.Write(tokenHelper.GetTokenSerialNumber());
            }
            catch
            {
                // Any exception is swallowed, so the caller sees failure only as exit code 1 and
                // success as the default 0.
                Environment.ExitCode = 1;
            }
        }
    }
}
