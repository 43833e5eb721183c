// Stand-in for the MsieJavaScriptEngine package, which is not served here and whose engine needs
// Windows. It keeps only the members StoreFarm calls and runs the scripts on the Jint engine.
using System;
using Jint;

namespace MsieJavaScriptEngine
{
    public enum JsEngineMode { Auto }

    public class JsEngineSettings
    {
        public JsEngineMode EngineMode { get; set; }
        public bool UseEcmaScript5Polyfill { get; set; }
        public bool UseJson2Library { get; set; }
    }

    public class MsieJsEngine : IDisposable
    {
        private readonly Engine engine = new Engine();

        public MsieJsEngine(JsEngineSettings settings)
        {
        }

        public void Execute(string code)
        {
            engine.Execute(code);
        }

        public T Evaluate<T>(string expression)
        {
            return (T)Convert.ChangeType(engine.Evaluate(expression).ToObject(), typeof(T));
        }

        public void Dispose()
        {
            engine.Dispose();
        }
    }
}
