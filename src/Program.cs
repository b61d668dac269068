/*
 * Scans every profile folder under the executable's data/profiles directory and repairs repeated
 * inventory item ids in each character.json. When an item's _id matches a later item's, the
 * earlier item gets a fresh "duped" id. Items lying between the two copies whose parentId names
 * that id are repointed to the new id. The whole JSON is then written back over the same file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace FixDupeId
{
    class Program
    {
        static void Main(string[] args)
        {
            int dupeid = 0;
            Random rnd = new Random();
            // The path is built from the executable's own folder, not the current working
            // directory.
            string accountsf = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "profiles");
            if (!Directory.Exists(accountsf))
            {
                Console.WriteLine("\nPut this file where you have server executable then run it again\nPress to finish application...");
                Console.ReadKey();
                Environment.Exit(0);
            }

            string[] accs = Directory.GetDirectories(accountsf);
            for (var c = 0; c < accs.Length; c++)
            {
                // The "default" folder is skipped by exact path equality, so it is never read or
                // rewritten.
                if (accs[c] == Path.Combine(accountsf, "default"))
                {
                    continue;
                }
                string ChrLoc = Path.Combine(accs[c], "character.json");
                // A profile folder without a character file has nothing to fix.
                if (!File.Exists(ChrLoc))
                {
                    continue;
                }
                StreamReader infile = File.OpenText(ChrLoc);
                JObject chr = (JObject)JToken.ReadFrom(new JsonTextReader(infile));
                infile.Close();
                infile.Dispose();

                // The list holds the array's own item tokens, so ids renamed below are seen by
                // later comparisons.
                List<JToken> chr_items = chr["data"][1]["Inventory"]["items"].ToList<JToken>();
                for (var A = 0; A < chr_items.Count - 1; A++)
                {
                    Console.Write(".");
                    for (var i = A + 1; i < chr_items.Count; i++)
                    {
                        if (JToken.DeepEquals(chr_items[A]["_id"], chr_items[i]["_id"]))
                        {
                            // A new number is drawn for each matching pair. For example, if items
                            // 0 and 5 share an id, only items 1 to 4 are checked as children.
                            // Later children keep the old id, which now belongs to item 5.
                            dupeid = rnd.Next(100000000, 999999999);
                            for (var B = A + 1; B < i; B++)
                            {
                                if (JToken.DeepEquals(chr_items[B]["parentId"], chr_items[A]["_id"]))
                                {
                                    chr["data"][1]["Inventory"]["items"][B]["parentId"] = "duped" + dupeid;
                                    Console.WriteLine("\nFound Duplication:" + chr_items[A]["_id"]);
                                }
                            }
                            chr["data"][1]["Inventory"]["items"][A]["_id"] = "duped" + dupeid;
                        }
                    }
                }
                // CreateText truncates the original file before the updated JSON is written.
                StreamWriter outs = File.CreateText(ChrLoc);
                using (JsonTextWriter writer = new JsonTextWriter(outs) )
                {
                    chr.WriteTo(writer);
                }
                outs.Close();
                outs.Dispose();

            }
            Console.WriteLine("\nFixing finished press button to exit...");
            Console.ReadKey();
            Environment.Exit(0);
        }
    }
}
