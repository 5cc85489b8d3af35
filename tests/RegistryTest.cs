using System;
using System.IO;
using Xunit;

// The tests share one HKLM and touch the same keys: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CisLib
{
    // Mono keeps HKLM as files in the folder that MONO_REGISTRY_PATH names: the tests get a
    // fresh one in their output folder, and leave the machine's registry as they found it.
    public abstract class RegistryTest
    {
        static RegistryTest()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "registry");
            if (Directory.Exists(path))
            {
                // Removing the folder gives each run an empty HKLM.
                Directory.Delete(path, true);
            }
            // Set in the static constructor, which runs before any test instance is built and so
            // before any registry access.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", path);
        }
    }
}
