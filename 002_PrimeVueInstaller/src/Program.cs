/*
 * Prints install progress, then stores the first argument, if any, as the machine-wide PRIMEVUE
 * variable.
 */
using System;

namespace PrimeVueInstaller {
    class Program {
        static int Main( string[] args ) {
            Console.WriteLine( "" );
            Console.WriteLine( "Completing Install:" );
            Console.WriteLine( "   Setting up the PrimeVue 2 environment..." );

            if( args.Length > 0 ) {
                try {
                    Environment.SetEnvironmentVariable( "PRIMEVUE", args[0], EnvironmentVariableTarget.Machine );
                }
                catch {
                    // Any exception while setting it, such as lacking rights for machine scope,
                    // gives exit code 6300; no argument still returns 0.
                    return 6300;
                }
            }

            return 0;
        }
    }
}
