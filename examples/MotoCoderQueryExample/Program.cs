using System;
using System.IO;
using MotoCoderQuery;

namespace MotoCoderQueryExample
{
    /// <summary>
    /// Points MOTOCODER_DIR at a folder (default: MotoCoder beside the working directory) and runs
    /// each query of MotoCoderQuery once. Every query first keeps only the licensed modules, so
    /// each answer is what the licence check allows.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            MCEnvironment environment = new MCEnvironment();
            environment.MOTOCODER_DIR = Path.GetFullPath(args.Length > 0 ? args[0] : "MotoCoder");
            environment.LicensedProduct = "MiroRix";
            environment.LicensedVersion = "1.0";
            string module = "ECM-5554-112-0902-xP";

            Console.WriteLine("MCEnvironment: {0} {1} {2}", environment.MOTOCODER_DIR, environment.LicensedProduct, environment.LicensedVersion);
            Show("ModuleQuery", new ModuleQuery().Run());
            Show("ModuleFamilyQuery", new ModuleFamilyQuery().Run());
            Show("ToolchainQuery", new ToolchainQuery { Module = module }.Run());
            Show("AllowedModulesQuery", new AllowedModulesQuery { Module = module }.Run());
            Show("NativeSizesQuery", new NativeSizesQuery { Module = module }.Run());
            Show("ResourceQuery", new ResourceQuery { Module = module }.Run());
            Show("BehaviorQuery", new BehaviorQuery { Module = module, Resource = "{'H1+','H1-'}" }.Run());
            Show("OptionsQuery", new OptionsQuery { Module = module, Behavior = "PWM Output", Resource = "{'H1+','H1-'}" }.Run());
            Show("TextNodeQuery", new TextNodeQuery { Module = module, XPath = "Target/Headers" }.Run());
        }

        static void Show(string name, string answer)
        {
            Console.WriteLine("{0}: {1}", name, answer);
        }
    }
}
