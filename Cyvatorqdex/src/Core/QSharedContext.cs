/*
 * Registers the default implementation of each core service interface in the shared Unity
 * container, so later Resolve calls build the concrete class, a new instance per request by
 * Unity's default. It has to run before any code resolves these services, QDnsResolver's timer
 * among them.
 */
using Cyvator.qdex.Core.Files;
using Cyvator.qdex.Core.Parser;
using Cyvator.qdex.Core.Scripting;
using Cyvator.qdex.Core.Timing;
using Cyvator.qdex.Core.Communications;
using Cyvator.qdex.Core.Threading;
using Unity;
using Unity.Injection;

namespace Cyvator.qdex.Core {
  public static class QSharedContext {
    public static void Initialize() {
      QContext.Container.RegisterType<IQXmlReaderFactory, QXmlReaderFactory>();
      QContext.Container.RegisterType<IQScriptFactory, QScriptFactory>();
      QContext.Container.RegisterType<IQParser, QDocumentParser>();
      QContext.Container.RegisterType<IQConsole, QConsole>();
      // InjectionConstructor pins QTimer to its constructor taking one string and fixes that
      // argument, instead of letting Unity choose a constructor.
      QContext.Container.RegisterType<IQTimer, QTimer>(new InjectionConstructor(""));
      QContext.Container.RegisterType<IQStaticThread, QStaticThreadImpl>();
      QContext.Container.RegisterType<IQUITimer, QUITimer>();
      QContext.Container.RegisterType<IQStreamDriverFactory, QStreamDriverFactory>();
      QContext.Container.RegisterType<IQFile, QFile>();
      QContext.Container.RegisterType<IQDirectory, QDirectory>();
      QContext.Container.RegisterType<IQUriResolver, QUriResolver>();
      QContext.Container.RegisterType<IQZipFile, QZipFile>();
      QContext.Container.RegisterType<IQThread, QThread>();
    }
  }
}
