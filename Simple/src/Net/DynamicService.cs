/*
 * Builds a callable SOAP client for a web service at run time, from nothing but its URL. The
 * constructor downloads the WSDL, generates proxy source with ServiceDescriptionImporter, compiles
 * it in memory through CodeDom and creates one instance of the proxy class. The compiled type and
 * its instance are kept in two static dictionaries keyed by URL, so later objects for the same
 * service skip the download and compile and share that instance. InvokeMethod then calls proxy
 * methods by name through reflection.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using System.Web.Services.Description;

namespace Simple.Net
{
    /// <summary>
    /// 动态WebService调用器，用于调用没有提供静态Dll引用的WebService
    /// </summary>
    public class DynamicService
    {
        /// <summary>
        /// Both caches are filled together and cleared together, so a key present in tpCaches
        /// always has an instance in itCaches.
        /// </summary>
        private static Dictionary<string, object> itCaches = new Dictionary<string, object>();
        private static Dictionary<string, System.Type> tpCaches = new Dictionary<string, System.Type>();
        private static bool useCache = true;
        private object inst;
        private System.Type svcType;
        private string webUrl;

        /// <summary>
        /// 获取或设置是否使用缓存。
        /// </summary>
        public static bool UseCache
        {
            get { return useCache; }
            // Turning caching off empties both caches. Proxies built while it is off are never
            // added later, so turning it back on starts from empty caches.
            set
            {
                useCache = value;
                //如果是关闭缓存，清空所有缓存
                if (!useCache)
                {
                    tpCaches.Clear();
                    itCaches.Clear();
                }
            }
        }
        /// <summary>
        /// Starts webUrl empty. It keeps that value when the constructor returns early from a cache
        /// hit.
        /// </summary>
        protected DynamicService()
        {
            this.webUrl = "";
        }
        /// <summary>
        /// 实例化一个动态WebService对象。
        /// </summary>
        /// <param name="url">WebService的连接URL</param>
        public DynamicService(string url)
            : this()
        {
            System.Net.WebClient webClient;
            System.IO.Stream stream;
            ServiceDescription desc;
            XElement remote;
            XElement service;
            string className;
            ServiceDescriptionImporter importer;
            System.CodeDom.CodeNamespace codeNameSpace;
            System.CodeDom.CodeCompileUnit codeUnit;
            System.CodeDom.Compiler.CodeDomProvider codeProvider;
            System.CodeDom.Compiler.CompilerParameters compParams;
            System.CodeDom.Compiler.CompilerResults result;
            // The lowercased URL is only the cache key, so URLs that differ only in letter case
            // share one cached type and instance; the URL itself is requested as given.
            string key = url.ToLower();
            //如果启用缓存，并且缓存有效，即重用之。
            if (useCache && tpCaches.ContainsKey(key))
            {
                // Cache hit: no WSDL download or compilation happens, and the shared instance is
                // reused.
                this.svcType = tpCaches[key];
                this.inst = itCaches[key];
                return;
            }
            //获取WSDL，读完即关闭流和连接
            using (webClient = new System.Net.WebClient())
            using (stream = webClient.OpenRead(url + "?WSDL"))
            {
                // webUrl is assigned only on this download path and is used in InvokeMethod's
                // error message.
                this.webUrl = url;
                // The WSDL is read twice from the same client. This copy is parsed into a
                // ServiceDescription for code generation, and the next is raw XML used to find the
                // service name.
                desc = ServiceDescription.Read(stream);
                remote = XElement.Parse(webClient.DownloadString(url + "?WSDL"));
            }
            // Takes the first service element in the root element's own namespace. Its name
            // attribute is then used as the name of the proxy class to load from the compiled
            // assembly.
            service = remote.Element(XName.Get("service", remote.Name.NamespaceName));
            className = service.Attribute("name").Value;

            //创建客户端代理代理类
            importer = new ServiceDescriptionImporter();
            importer.ProtocolName = "Soap";
            importer.Style = ServiceDescriptionImportStyle.Client;
            importer.CodeGenerationOptions = System.Xml.Serialization.CodeGenerationOptions.GenerateProperties | System.Xml.Serialization.CodeGenerationOptions.GenerateNewAsync;
            importer.AddServiceDescription(desc, null, null);

            //生成客户端代理类代码
            codeNameSpace = new System.CodeDom.CodeNamespace();
            codeUnit = new System.CodeDom.CodeCompileUnit();
            codeUnit.Namespaces.Add(codeNameSpace);
            importer.Import(codeNameSpace, codeUnit);
            codeProvider = System.CodeDom.Compiler.CodeDomProvider.CreateProvider("CSharp");

            //设定编译参数
            compParams = new System.CodeDom.Compiler.CompilerParameters();
            compParams.GenerateExecutable = false;
            // The proxy is compiled into an in-memory library that references the framework
            // assemblies its generated code uses.
            compParams.GenerateInMemory = true;
            compParams.ReferencedAssemblies.Add("System.dll");
            compParams.ReferencedAssemblies.Add("System.Xml.dll");
            compParams.ReferencedAssemblies.Add("System.Web.Services.dll");
            compParams.ReferencedAssemblies.Add("System.Data.dll");

            //编译代理类
            result = codeProvider.CompileAssemblyFromDom(compParams, new System.CodeDom.CodeCompileUnit[] { codeUnit });
            if (!result.Errors.HasErrors)
            {
                //生成代理实例
                this.svcType = result.CompiledAssembly.GetType(className);
                this.inst = System.Activator.CreateInstance(this.svcType);
                // The type and instance are cached only after a successful compile, so a failed
                // build is attempted again the next time the constructor runs.
                if (useCache)
                {
                    tpCaches.Add(key, this.svcType);
                    itCaches.Add(key, this.inst);
                }
            }
            else
            {
                // Every compiler error is joined one per line into the exception message.
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < result.Errors.Count; i++)
                {
                    sb.AppendLine(result.Errors[i].ErrorText);
                }
                throw new System.Exception(string.Format("为“{0}”创建WebService时出现编译错误，\r\n{1}", url, sb.ToString()));
            }
        }
        /// <summary>
        /// 调用指定的方法
        /// </summary>
        /// <typeparam name="TResult">返回值类型。</typeparam>
        /// <param name="methodName">要调用的方法名。</param>
        /// <param name="pars">要传递的参数。</param>
        /// <returns>返回调用结果</returns>
        public TResult InvokeMethod<TResult>(string methodName, params object[] pars)
        {
            // Looks up a public method by exact name. If the name is overloaded, GetMethod throws
            // AmbiguousMatchException.
            System.Reflection.MethodBase method = svcType.GetMethod(methodName);
            if (method == null)
            {
                throw new System.Exception(string.Format("WebService“{0}”中“{1}”类型不存在名称为“{2}”的方法。", this.webUrl, svcType.Name, methodName));
            }
            else
            {
                // pars must match the proxy method's parameters in order and type. The boxed
                // return value is cast to TResult, so a mismatched TResult throws
                // InvalidCastException.
                return (TResult)method.Invoke(inst, pars);
            }
        }
    }
}
