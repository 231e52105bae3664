using System;
using LorlaVex.MiroRix.FixedNonVolatile.DataModel;

// Loads a fixed non-volatile layout XML, prints each data store and saves the layout back.
// Usage: FixedNonVolatileLayoutExample.exe layout.xml (the file is rewritten as Save writes it)
class Program
{
    static void Main(string[] args)
    {
        FixedNonVolatileLayout layout = FixedNonVolatileLayout.Load(args[0]);
        foreach (FixedNonVolatileDataStore store in layout.DataStores)
        {
            Console.WriteLine("{0}: {1} {2}", store.Name, store.Datatype, store.FormattedDimensions);
        }
        layout.Save(args[0]);
    }
}
