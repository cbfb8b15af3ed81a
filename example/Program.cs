using System;
using ASCOM.PyxisLE_ASCOM;

// Checks the update file for a newer version than the one given as the argument, e.g. "1.0".
try
{
    if (!NewVersionChecker.CheckLatestVerisonNumber(NewVersionChecker.ProductType.PyxisLE))
    {
        Console.WriteLine("No version information was found.");
        return 1;
    }
    NewVersionChecker.CompareToLatestVersion(new Version(args[0]));
    Console.WriteLine("Latest version: " + NewVersionChecker.NewerVersionNumber);
    Console.WriteLine("Page: " + NewVersionChecker.NewerVersionURL);
    Console.WriteLine("Newer version available: " + NewVersionChecker.NewerVersionAvailable);
    return 0;
}
catch (Exception ex)
{
    Console.WriteLine(ex.Message);
    return 1;
}
