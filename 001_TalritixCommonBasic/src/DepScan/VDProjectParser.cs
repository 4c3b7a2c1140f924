/*
 * Turns a brace-nested text project file into an XElement tree under a File root that records the
 * file's path, times and machine name. A stack tracks open sections: a quoted name line opens one,
 * a closing brace ends it, and quoted key-value lines become leaf elements of the current one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Talritix.Common.Basic.DepScan
{
    public static class VDProjectParser
    {
        public static XElement LoadAsXml(string vdProjectFilename)
        {
            var fi = new FileInfo(vdProjectFilename);
            using (var reader = new StreamReader(fi.FullName))
            {
                var stk = new Stack<XElement>();

                var root = new XElement("File",
                                        new XAttribute("Name", fi.FullName),
                                        new XAttribute("CreatedUtc", fi.CreationTimeUtc),
                                        new XAttribute("ModifiedUtc", fi.LastWriteTimeUtc),
                                        new XAttribute("Machine", Environment.MachineName)
                                    );

                stk.Push(root);

                // Mirrors the top of stk after every push and pop.
                var stackTop = root;

                var line = reader.ReadLine();
                while (line != null)
                {
                    if (Regex.IsMatch(line, @"^\s*}"))
                    {
                        stk.Pop();
                        // Stack enumeration starts at the top, so First() is the new top; popping
                        // the root empties the stack and First() throws.
                        stackTop = stk.First();
                    }
                    else if (Regex.Match(line, "\\x22(\\w+)\\x22 = \\x22(.+)\\x22") is Match m && m.Success)
                    {
                        // Keys match \w+, so they are valid element names; for example "Name" =
                        // "Setup" becomes <Name>Setup</Name>.
                        var leftVar = m.Groups[1].Value;
                        var rightValue = m.Groups[2].Value;

                        var el = new XElement(leftVar, rightValue);
                        stackTop.Add(el);
                    }
                    else
                    {
                        var nameMatch = Regex.Match(line, "^\\s*\\x22(.+)\\x22\\s*$");
                        var name = nameMatch.Groups[1].Value;

                        // Names that aren't plain word characters can't be element names, so they
                        // go in a data attribute of a node element.
                        var el = Regex.IsMatch(name, @"^\w+$")
                                    ? new XElement(name)
                                    : new XElement("node", new XAttribute("data", name));
                        stackTop.Add(el);

                        stk.Push(el);
                        stackTop = el;

                        line = reader.ReadLine(); // skip { line
                    }

                    line = reader.ReadLine();
                }

                return root;
            }
        }
    }
}
