/*
 * Command-line entry point that maps the first argument to one install or uninstall step. The
 * steps are editing mapisvc.inf files, adding or removing per-user MAPI registry entries for one
 * of two product families, changing the PATH variable together with a DLL copy, or changing
 * registry entries for the detected product. Each step runs in its own try block, prints any
 * exception text and turns the outcome into the exit code. A missing or unknown argument prints
 * the help text and waits for a key.
 */
using System;

namespace IxtaRia
{
    class Program
    {
        /// <summary>
        /// The exit code is 0 when the chosen step finishes. It is -1 after the help text, after
        /// any failing add or change step, and after a failing dev-box removal. The other removal
        /// steps print their error but still return 0.
        /// </summary>
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                return ShowHelp();
            }

            // Lowercasing makes the match case-insensitive, so the mixed-case names in the help
            // text, such as -AddMapiServiceSections, select these lowercase cases.
            var paramName = args[0].ToLowerInvariant();

            switch (paramName)
            {
                case "-addmapiservicesections":
                    try
                    {
                        MapiSvcInfFileChanger.AddMapiServiceSections();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        return -1;
                    }

                    break;

                // Unlike the add case, a failure here is only printed, and control continues to
                // the exit code 0.
                case "-removemapiservicesections":
                    try
                    {
                        MapiSvcInfFileChanger.RemoveMapiServiceSections();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }

                    break;

                case "-fcaddmapiregistry":
                    try
                    {
                        HKCUMapiRegistryChanger.AddMapiRegistryEntriesForFirmCentral();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        return -1;
                    }

                    break;
                
                case "-fcremovemapiregistry":
                    try
                    {
                        HKCUMapiRegistryChanger.RemoveMapiRegistryEntriesForFirmCentral();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }

                    break;

                case "-concourseaddmapiregistry":
                    try
                    {
                        HKCUMapiRegistryChanger.AddMapiRegistryEntriesForConcourse();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        return -1;
                    }

                    break;

                case "-concourseremovemapiregistry":
                    try
                    {
                        HKCUMapiRegistryChanger.RemoveMapiRegistryEntriesForConcourse();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }

                    break;
                
                case "-addmapitopathvariable":
                    try
                    {
                        // args[1] is the install directory. When it is missing, the index throws,
                        // and the catch prints the exception and returns -1. The path is passed on
                        // in lowercase.
                        var installLocation = args[1].ToLowerInvariant();
                        if (string.IsNullOrEmpty(installLocation))
                        {
                            throw new Exception();
                        }

                        // PATH is changed before the DLL copy, so if AddToPath throws, the copy
                        // does not run.
                        PathChanger.AddToPath(installLocation);
                        PathChanger.CopyPaMspDllIfOutlook2013OrAbove();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        return -1;
                    }

                    break;
                
                case "-removemapifrompathvariable":
                    try
                    {
                        var installLocation = args[1].ToLowerInvariant();
                        if (string.IsNullOrEmpty(installLocation))
                        {
                            throw new Exception();
                        }

                        PathChanger.RemoveFromPath(installLocation);
                        PathChanger.RemovePaMspDllIfOutlook2013OrAbove();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                    }

                    break;

                // Change PATH for Dev & test Team

                case "-addmapitopathvariabledevbox":
                    // The dev-box variants call AddToPathDev and RemoveFromPathDev but share the
                    // same DLL step as the regular cases; neither variant appears in the help
                    // text.
                    try
                    {
                        var installLocation = args[1].ToLowerInvariant();
                        if (string.IsNullOrEmpty(installLocation))
                        {
                            throw new Exception();
                        }

                        PathChanger.AddToPathDev(installLocation);
                        PathChanger.CopyPaMspDllIfOutlook2013OrAbove();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        return -1;
                    }

                    break;
                
                // This removal returns -1 on failure, unlike the other removal cases.
                case "-removemapifrompathvariabledevbox":
                    try
                    {
                        var installLocation = args[1].ToLowerInvariant();
                        if (string.IsNullOrEmpty(installLocation))
                        {
                            throw new Exception();
                        }

                        PathChanger.RemoveFromPathDev(installLocation);
                        PathChanger.RemovePaMspDllIfOutlook2013OrAbove();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        return -1;
                    }

                    break;
                
                case "-changemapiguid":
                    try
                    {
                        // The detected product code decides which registry change runs; an unknown
                        // family only prints a message and still exits with 0.
                        switch (MellaLor.Utilities.Registry.PaProducts.GetProductCode())
                        {
                            case MellaLor.Utilities.Services.PaProductFamily.FIRMCENTRAL:
                                HKCUMapiRegistryChanger.ChangeMapiRegistryEntriesForFirmCentral();
                                break;

                            case MellaLor.Utilities.Services.PaProductFamily.CONCOURSE:
                                HKCUMapiRegistryChanger.ChangeMapiRegistryEntriesForConcourse();
                                break;

                            case MellaLor.Utilities.Services.PaProductFamily.UNKNOWN:
                                Console.WriteLine("Unknown product code.");
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.ToString());
                        return -1;
                    }

                    break;
                // Any unrecognised first argument shows the help text, and Main returns the -1 it
                // yields.
                default:
                    return ShowHelp();
            }

            return 0;
        }

        /// <summary>
        /// Lists the options and then blocks in Console.ReadKey until a key is pressed, which needs
        /// an interactive console. Its -1 becomes Main's exit code.
        /// </summary>
        private static int ShowHelp()
        {
            Console.WriteLine("-AddMapiServiceSections      -- Add Desktop Sections to MapiSvc.Inf file");
            Console.WriteLine("-RemoveMapiServiceSections   -- Remove Desktop Sections to MapiSvc.Inf file");
            Console.WriteLine("-FCAddMapiRegistry           -- Add Mapi Registry Sections to HKCU for Firm Central");
            Console.WriteLine("-FCRemoveMapiRegistry        -- Remove Mapi Registry Sections to HKCU for Firm Central");
            Console.WriteLine("-ConcourseAddMapiRegistry    -- Add Mapi Registry Sections to HKCU for Concourse");
            Console.WriteLine("-ConcourseRemoveMapiRegistry -- Remove Mapi Registry Sections to HKCU for Concourse");
            Console.WriteLine("-AddMapiToPathVariable installdir -- Add x64 or x86 folder to path variable based on installdir argument");
            Console.WriteLine("-RemoveMapiFromPathVariable installdir -- Remove x64 or x86 folder from path variable based on installdir argument");
            Console.WriteLine("-ChangeMapiGuid -- Modifies the Mapi Registry Services");

            Console.WriteLine("\npress a key to exit");
            Console.ReadKey();
            return -1;
        }
    }
}
