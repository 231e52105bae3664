#pragma warning disable 108

namespace NUnit.Phone.Gui
{
    using global::System;
    using global::System.Collections.Generic;
    using global::System.IO;
    using global::System.Linq;
    using global::System.Reflection;
    using global::System.Threading;

    using global::NUnit.Framework.Api;
    using global::NUnit.Framework.Internal;

    using global::NUnitLite.Runner;

    /// <summary>
    /// UI データバインド用ロジック
    /// </summary>
    public class TestManager
    {
        /// <summary>
        /// <see cref="TestManager"/>
        /// </summary>
        private static TestManager instance;

        /// <summary>
        /// アセンブリ情報
        /// </summary>
        private readonly ICollection<Assembly> assemblies;

        /// <summary>
        /// 初期化フラグ
        /// </summary>
        private bool initialized;

        /// <summary>
        /// ルートテスト情報
        /// </summary>
        private ITest rootTest;

        /// <summary>
        /// テスト実行処理
        /// </summary>
        private TestRunner runner;

        /// <summary>
        /// Initializes a new instance of the <see cref="TestManager" /> class.
        /// prevents a default instance of the <see cref="TestManager" /> class from being created
        /// </summary>
        private TestManager()
        {
            // A LinkedList keeps assemblies in the order they were added, and that order becomes
            // the order of child suites under the combined root.
            this.assemblies = new LinkedList<Assembly>();
        }

        /// <summary>
        /// <see cref="TestManager"/>
        /// </summary>
        public static TestManager Instance
        {
            get
            {
                // The instance is created on first access, with no lock around this check.
                if (instance == null)
                {
                    instance = new TestManager();
                }

                return instance;
            }
        }

        /// <summary>
        /// ルートテスト情報を取得します。
        /// </summary>
        /// <value>The root test.</value>
        public ITest RootTest
        {
            get
            {
                // Reading this builds the test tree on first use, after which AddAssembly refuses
                // new assemblies.
                this.InitializeTests();
                return this.rootTest;
            }
        }

        /// <summary>
        /// テスト実行処理を取得します。
        /// </summary>
        public TestRunner Runner
        {
            get
            {
                this.InitializeTests();
                return this.runner;
            }
        }

        public bool AutoStart { get; set; }

        /// <summary>
        /// テスト実行対象となるアセンブリのロードを行います。
        /// </summary>
        public void AddAssembly(Assembly assembly)
        {
            lock (this)
            {
                // Once the tree and runner are built, a later assembly could not join them, so
                // adding is refused.
                if (this.initialized)
                {
                    throw new NotSupportedException();
                }

                if (assembly == null)
                {
                    throw new ArgumentNullException("assembly");
                }

                this.assemblies.Add(assembly);
            }
        }

        /// <summary>
        /// テスト情報を取得します。
        /// </summary>
        public ITest RetrieveTest(int identifier)
        {
            this.InitializeTests();
            // RootTest stays null after a failed first load, so null is returned instead of
            // searching.
            if (this.RootTest != null)
            {
                return RetrieveTest(this.RootTest, identifier);
            }

            return null;
        }

        /// <summary>
        /// テスト情報を取得します。
        /// </summary>
        private static ITest RetrieveTest(ITest reference, int identifier)
        {
            // Depth-first, parent before children; the first test with the id wins, and null means
            // no match anywhere below.
            if (reference.Id == identifier)
            {
                return reference;
            }

            if (reference.HasChildren)
            {
                foreach (var child in reference.Tests)
                {
                    var result = RetrieveTest(child, identifier);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// テスト情報を初期化します。
        /// </summary>
        private void InitializeTests()
        {
            // The runner is set last, so once it is there the tree is complete.
            if (this.runner != null)
            {
                return;
            }

            Test suite;
            lock (this)
            {
                // A caller that waited here while another one loaded returns with its result.
                if (this.initialized)
                {
                    return;
                }

                // The flag is set before the checks and loading, so a throw here happens only on
                // the first call; later calls return with rootTest and runner still null.
                this.initialized = true;

                if (this.assemblies.Count == 0)
                {
                    throw new NotSupportedException();
                }

                // One assembly becomes the root itself; several are wrapped under a suite named
                // "global", in the order they were added.
                if (this.assemblies.Count == 1)
                {
                    suite = TestLoader.Load(this.assemblies.First());
                }
                else
                {
                    var globalSuite = new TestSuite("global");
                    foreach (var assembly in this.assemblies)
                    {
                        globalSuite.Add(TestLoader.Load(assembly));
                    }

                    suite = globalSuite;
                }

                this.rootTest = suite;
                this.runner = new TestRunner();
            }
        }
    }
}
