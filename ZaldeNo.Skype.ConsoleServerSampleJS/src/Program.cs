/*
 * Starts the console server by forcing ObjectImpl's static setup, running ConsoleServer until Run
 * returns, and then calling the runtime cleanup. The other members send cloning and string
 * conversion through ObjectImpl.
 */
using System;
using System.Runtime.CompilerServices;
using com.ms.vjsharp.lang;
using com.ms.vjsharp.util;

namespace ZaldeNo.Skype.ConsoleServerSampleJS {
    [com.ms.vjsharp.cor.JavaFlags(32)]
    public class Program {
        public static void Main(System.String[] args) {
            // Runs ObjectImpl's static constructor before any other object is created.
            RuntimeHelpers.RunClassConstructor(typeof(com.ms.vjsharp.lang.ObjectImpl).TypeHandle);
            
            ConsoleServer server = new ConsoleServer();
            server.Run();
            // Runs only after Run returns, which happens once _close is set.
            Utilities.cleanupAfterMainReturns();
        }
        [com.ms.vjsharp.cor.JavaFlags(0)]
        public Program() {
        }
        [com.ms.vjsharp.cor.JavaFlags(4227077)]
        [com.ms.vjsharp.cor.JavaThrownExceptions("1;java/lang/CloneNotSupportedException;")]
        public virtual System.Object MemberwiseClone() {
            // The result of ObjectImpl.clone is discarded, and only the shallow copy from the base
            // MemberwiseClone is returned.
            com.ms.vjsharp.lang.ObjectImpl.clone(this);
            return base.MemberwiseClone();
        }
        [com.ms.vjsharp.cor.JavaFlags(4227073)]
        public override System.String ToString() {
            return com.ms.vjsharp.lang.ObjectImpl.jloToString(this);
        }
    }
}
