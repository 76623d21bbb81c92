using System;
using System.Collections.Generic;
using System.Reflection;
using GarreLix.Resources;
using System.IO;

namespace GarreLix.Assemblies
{
    /// <summary>
    /// This class is used to find certain type of classes defined in an assembly folder.
    /// The classes are differentiated by their attributes.
    /// </summary>
    public class AssemblyFinder:MarshalByRefObject
    {
        /// <summary>
        /// This function returns a dictionary of a list of Types.
        /// The key of the dictionary is the relative path of the assembly file, without its extension.
        /// For each key, there may be several matched classes defined.
        /// The parameters defines the root directory of the assembly folder and the type of attribute.
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="attr"></param>
        /// <returns></returns>
        public Dictionary<string, List<TypeInfomation>> FindAttrClasses(string dir, string attr) 
        {
            return FindAttrClasses(dir, attr, true);
        }

        /// <summary>
        /// This function returns a dictionary of a list of Types.
        /// The key of the dictionary is the relative path of the assembly file, without its extension.
        /// For each key, there may be several matched classes defined.
        /// The first parameters defines the root directory of the assembly folder,
        /// the second one defines the type of attribute,
        /// the third param defines whether a class should contain this attribute,
        /// True is should contains and false is should not contain.
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="attr"></param>
        /// <param name="contains"></param>
        /// <returns></returns>
        public Dictionary<string, List<TypeInfomation>> FindAttrClasses(string dir, string attr, bool contains){
            Dictionary<string, List<TypeInfomation>> dict = new Dictionary<string,List<TypeInfomation>>();
            getAssmbList(dir, dir, attr, contains, dict);         //recursively list sub folder
            
            return dict;
        }

        /// <summary>
        /// This function is just a helper function to support the class's operation.
        /// </summary>
        /// <param name="dir"></param>
        /// <param name="table"></param>
        private void getAssmbList(String basedir, String dir, String attr, bool contains, Dictionary<string, List<TypeInfomation>> table)
        {
            String[] files = Directory.GetFiles(dir, "*.dll");
            foreach (String file in files)
            {//pick up assembly dlls
                // Native DLLs are skipped before loading, since Assembly.LoadFrom would throw on
                // them.
                if (!IsCLR(file))
                    continue;
                try
                {
                    // Loads into the current AppDomain and is never unloaded; deriving from
                    // MarshalByRefObject lets a caller run this in a separate domain.
                    Assembly aFile = Assembly.LoadFrom(file);
                    Type[] types = aFile.GetTypes();
                    foreach (Type type in types)
                    {//pick up classes
                        if (!type.IsClass)
                            continue;
                        object[] attributes = type.GetCustomAttributes(false);
                        bool neither = true;
                        foreach (object obj in attributes)
                        {//pick out not matching ones
                            // Matching compares the attribute's full type name, so attr must be
                            // namespace-qualified; a bare class name never matches.
                            if (obj.GetType().FullName == attr)
                            {
                                neither = false;
                                break;
                            }
                        }
                        // With contains true only tagged classes are kept; with contains false
                        // only untagged ones are.
                        if (contains && neither)
                            continue;
                        if (!contains && !neither)
                            continue;

                        //save into dictionary
                        String ns = file.Substring(basedir.Length);
                        // The key is the path relative to basedir with the leading separator and
                        // the extension removed, e.g. basedir C:\lib and file C:\lib\sub\A.dll
                        // give key sub\A.
                        ns = ns.TrimStart(new Char[] { '\\', Path.DirectorySeparatorChar });
                        int p = ns.LastIndexOf('.');
                        ns = ns.Substring(0, p);
                        List<TypeInfomation> list;
                        if (table.ContainsKey(ns))
                        {
                            list = table[ns];
                        }
                        else
                        {
                            list = new List<TypeInfomation>();
                            table.Add(ns, list);
                        }
                        TypeInfomation info = new TypeInfomation();
                        info.TypeName = type.FullName;

                        //get short description and detail description
                        // A class that cannot be created (abstract, or with no parameterless
                        // constructor), or whose ShortName or Description throws, is listed
                        // without what could not be read.
                        object o = null;
                        try
                        {
                            o = type.Assembly.CreateInstance(type.FullName);
                            PropertyInfo pi = type.GetProperty("ShortName");
                            if (pi != null)
                            {
                                info.ShortDescr = pi.GetValue(o, null) as String;
                                // Description is only read when ShortName exists; a class with
                                // ShortName but no Description throws here.
                                pi = type.GetProperty("Description");
                                info.LongDescr = pi.GetValue(o, null) as String;
                            }
                        }
                        catch
                        {
                        }

                        list.Add(info);
                    }
                    
                }
                catch
                {
                }
            }
            // Subfolders are searched after the files of the current folder, so keys of one folder
            // are filled before its children.
            String[] subDirs = Directory.GetDirectories(dir);
            foreach (String subDir in subDirs)
            {
                getAssmbList(basedir, subDir, attr, contains, table);
            }
        }


        /// <summary>
        /// Judge whether an assembly has CLR according to the Datadirectory.
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        private bool IsCLR(String file)
        {
            //To hold the e_lfanew value from the IMAGE_DOS_HEADER, a member of the dot exe file
            uint nPeHeaderOffset;
            //
            //IMAGE_DATA_DIRECTORY array for .Net applications
            uint[] iClrVirtualAddress = new uint[16];
            uint[] iClrSize = new uint[16];
            try
            {
                //
                //open the source file as a stream
                using (Stream strmFromFile = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    //
                    //encapsulate the stream with the BinaryReader
                    BinaryReader brSteamOfBytes = new BinaryReader(strmFromFile);
                    //
                    //locate and confirm the e_lfanew value
                    strmFromFile.Position = 60;
                    // Offset 60 holds e_lfanew, the file offset of the PE signature.
                    nPeHeaderOffset = brSteamOfBytes.ReadUInt32();
                    //
                    //locate the NT headers
                    strmFromFile.Position = nPeHeaderOffset;
                    // Skips the four-byte PE signature.
                    brSteamOfBytes.ReadUInt32();
                    //Signature
                    //
                    //20 bytes of the IMAGE_FILE_HEADER structure
                    brSteamOfBytes.ReadUInt16();
                    //Machine
                    brSteamOfBytes.ReadUInt16();
                    //NumberOfSections
                    brSteamOfBytes.ReadUInt32();
                    //TimeDateStamp
                    brSteamOfBytes.ReadUInt32();
                    //PointerToSymbolTable
                    brSteamOfBytes.ReadUInt32();
                    //NumberOfSymbols
                    brSteamOfBytes.ReadUInt16();
                    //SizeOfOptionalHeader
                    brSteamOfBytes.ReadUInt16();
                    //Characteristics
                    //
                    //Before locating the IMAGE_DATA_DIRECTORY array, the first 96 bytes
                    //of the IMAGE_OPTIONAL_HEADER need to be skipped; the 64-bit header,
                    //whose Magic is 0x20b, has 112 of them
                    UInt16 PositionOfIDD = Convert.ToUInt16(
                    Convert.ToUInt16(strmFromFile.Position) + 96);
                    if (brSteamOfBytes.ReadUInt16() == 0x20b)
                        PositionOfIDD += 16;
                    //
                    //Setting the Position of the stream to this calculated value
                    strmFromFile.Position = PositionOfIDD;
                    //
                    //read the array in a loop with 8 bytes each array position consists
                    for (int i = 0; i < iClrSize.Length - 1; i++)
                    {
                        iClrVirtualAddress[i] = brSteamOfBytes.ReadUInt32();
                        iClrSize[i] = brSteamOfBytes.ReadUInt32();
                    }
                }
            }
            catch
            {
                // Files too short or unreadable are treated as non-CLR.
                return false;
            }
            //
            //entry 14 is the CLR runtime header
            if (iClrVirtualAddress[14] != 0)
                return true;
            return false;
        }
    }
}
