/*
 * Stores one static service provider, set by SetupProperties, for code within this assembly to
 * read.
 */
using System;

namespace AlreLin.SBPostProcessors
{
    public class WELRORIOPostProcessorsStaticProperties
    {
        internal static IServiceProvider GameService;

        public static void SetupProperties(IServiceProvider service)
        {
            // Each call overwrites the previous provider without any check.
            GameService = service;
        }


    }
}
