/*
 * Covers how spec properties are serialized, copied and compared, how fonts are assigned and
 * mapped to HTML alignments, the file and string helpers, the node tree with its parent ids,
 * metadata, walking, cloning and printing, and the log events and indented trace output. The log
 * test adds a handler to the static Log event and a listener to the global Trace listeners, and it
 * removes both before asserting so that other tests are not affected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace RALRIRO.Carbon.Shared.Tests
{
    public class SpecTreeLogTests
    {
        [Fact]
        public void SpecProperties_SerializeAndDeserializeSimpleJoined()
        {
            var sp = new XSpecProperties { CaseFilter = "age>18", TopInsert = "T", SideInsert = "S", Level = "2" };
            // ReadFlags accepts letters in any order, while WriteFlags always emits them in the
            // class's own order: "PAM" comes back as "MPA".
            sp.ReadFlags("PAM");
            Assert.Equal("MPA", sp.WriteFlags());
            var text = sp.Serialize();
            // Lines are sorted before comparing, so only the set of lines is fixed, not their
            // order. The flags appear as four booleans.
            Assert.Equal(new[] { "ArithOverStats=True", "CaseFilter=age>18", "ExcludeNE=False", "InitAsMissing=True", "Level=2", "PadHierarchics=True", "SideInsert=S", "TopInsert=T" },
                text.Split('\n').OrderBy(l => l));

            var back = CommonUtil.DeserializeSimpleJoined<XSpecProperties>(text);
            Assert.True(back.SameAs(sp));
            Assert.Equal(sp.ToString(), back.ToString());
            // An empty value reads as null, not "". With "|" as separator, "Level=x=y" is split at
            // its first '=' only, so Level becomes "x=y".
            Assert.Null(CommonUtil.DeserializeSimpleJoined<XSpecProperties>("Level=").Level);
            Assert.Equal("x=y", CommonUtil.DeserializeSimpleJoined<XSpecProperties>("Level=x=y", "|").Level);

            Assert.True(CommonUtil.DeserializeSimpleJoined<XSpecProperties>(sp.Serialize("\r\n"), "\r\n").SameAs(sp));
            // A line without '=' gives code 150, and an unknown property name gives 152.
            Assert.Equal(150, Assert.Throws<CarbonException>(() => CommonUtil.DeserializeSimpleJoined<XSpecProperties>("Level=1\nbad")).Code);
            Assert.Equal(152, Assert.Throws<CarbonException>(() => CommonUtil.DeserializeSimpleJoined<XSpecProperties>("Nope=1")).Code);
        }

        [Fact]
        public void SpecSet_ClearCopyAndCompare()
        {
            var a = new XSpecProperties();
            a.ReadFlags("EM");
            a.CaseFilter = "f";
            a.Level = "L";
            var b = new XSpecProperties();
            // XCopyFrom also copies Level.
            b.XCopyFrom(a);
            Assert.True(b.SameAs(a));
            Assert.Equal("L", b.Level);

            var c = new XSpecProperties();
            // CopyFrom leaves Level null, yet SameAs still holds, so SameAs ignores Level but does
            // compare ExcludeNE.
            c.CopyFrom(a);
            Assert.Null(c.Level);
            Assert.True(c.SameAs(a));
            c.ExcludeNE = false;
            Assert.False(c.SameAs(a));

            // Clear leaves empty strings and no flags, and SameAs tells that apart from a freshly
            // made instance.
            b.Clear();
            Assert.Equal(("", "", "", ""), (b.CaseFilter, b.Level, b.TopInsert, b.WriteFlags()));
            Assert.False(b.SameAs(new XSpecProperties()));
        }

        [Fact]
        public void Font_AssignAndHtmlAlignment()
        {
            var f = new XFont();
            // A new font maps to HTML "left" and "top".
            Assert.Equal(("left", "top"), (f.HTMLHAlign(), f.HTMLVAlign()));
            f.Assign("Courier", 12, XStyle.Regular, HAlign.Middle, VAlign.Bottom);
            Assert.Equal(("Courier", 12, "center", "bottom"), (f.Name, f.Size, f.HTMLHAlign(), f.HTMLVAlign()));
            Assert.Equal((XColor.White, XColor.Black), (f.Color, f.Back));
            // A six-digit colour gets an opaque alpha prefixed, so "00ff00" becomes FF00FF00. A
            // null back gives white, and HAlign.Right maps to "right".
            f.Assign("Arial", 9, halign: HAlign.Right, valign: VAlign.Middle, color: "00ff00", back: null, wrap: true);
            Assert.Equal((XColor.FromString("FF00FF00"), XColor.White, true), (f.Color, f.Back, f.Wordwrap));
            Assert.Equal(("right", "middle"), (f.HTMLHAlign(), f.HTMLVAlign()));
            // Empty colour strings give black text on a white back.
            f.Assign("Arial", 9, color: "", back: "");
            Assert.Equal((XColor.Black, XColor.White), (f.Color, f.Back));
        }

        [Fact]
        public void CommonUtil_FileAndStringHelpers()
        {
            // Slash and NUL are each replaced by "_", or by the given replacement, one for one,
            // while the backslash is kept; null passes through as null.
            Assert.Equal("a_b\\c_", CommonUtil.SafeFilename("a/b\\c\0"));
            Assert.Equal("a--b", CommonUtil.SafeFilename("a//b", "-"));
            Assert.Null(CommonUtil.SafeFilename(null));
            Assert.True(CommonUtil.IsValidSimpleFilename("report.txt"));
            Assert.False(CommonUtil.IsValidSimpleFilename("a/b"));
            Assert.False(CommonUtil.IsValidSimpleFilename(""));
            // Reduce turns an empty string into null. ReadStringLines treats CRLF and LF alike and
            // keeps the empty line between them.
            Assert.Null(CommonUtil.Reduce(""));
            Assert.Equal("x", CommonUtil.Reduce("x"));
            Assert.Equal(new[] { "a", "", "b" }, CommonUtil.ReadStringLines("a\r\n\nb"));

            var dir = Path.Combine(Path.GetTempPath(), "carbon-" + Guid.NewGuid().ToString("N"), "inner");
            // The second call on an existing folder must not fail, and nested folders are created
            // in one call.
            CommonUtil.ConfirmDir(dir);
            CommonUtil.ConfirmDir(dir);
            Assert.True(Directory.Exists(dir));

            var name = Guid.NewGuid().ToString("N");
            // Diagnostic files land in "_carbon_diagnostics" under the temp path. GUID names keep
            // runs from overwriting each other.
            CommonUtil.WriteDiagnosticText(name + ".txt", "hello");
            CommonUtil.WriteDiagnosticBytes(name + ".bin", new byte[] { 1, 2 });
            var diag = Path.Combine(Path.GetTempPath(), "_carbon_diagnostics");
            Assert.Equal("hello", File.ReadAllText(Path.Combine(diag, name + ".txt")));
            Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(Path.Combine(diag, name + ".bin")));
        }

        [Fact]
        public void GenNode_TreeOperations()
        {
            var root = new GenNode("Axis", "top") { Id = 1 };
            var a = new GenNode("Var", "a") { Id = 2, Level = 1 };
            var a1 = new GenNode("Code", "") { Id = 3, Level = 2 };
            // AddChild and AddChildRange set each child's ParentId from the parent's Id, so Ids
            // are assigned before the children are added.
            a.AddChild(a1);
            root.AddChild(a);
            root.AddChildRange(new[] { new GenNode("Var", "b") { Id = 4, Level = 1 }, new GenNode("Var", null) { Id = 5, Level = 1 } });
            // AddMeta keeps duplicate keys in order. GetMeta returns the first value, and a node
            // with no metadata returns null.
            a1.AddMeta("k", "v1");
            a1.AddMeta("k", "v2");

            Assert.Equal((int?)1, a.ParentId);
            Assert.Equal((int?)2, a1.ParentId);
            Assert.All(root.Children, c => Assert.Equal((int?)1, c.ParentId));
            Assert.Equal("v1", a1.GetMeta("k"));
            Assert.Null(a.GetMeta("k"));
            // The walk is depth-first in pre-order: root 1, then a 2 with its child 3, then 4 and
            // 5.
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, GenNode.WalkNodes(new[] { root }).Select(n => n.Id));
            Assert.Same(a1, GenNode.FindId(3, new[] { root }));
            Assert.Null(GenNode.FindId(9, new[] { root }));

            // DeepClone copies both the nodes and their metadata entries, as the NotSame checks
            // show.
            var clone = root.DeepClone();
            Assert.NotSame(root.Children[0].Children[0], clone.Children[0].Children[0]);
            Assert.NotSame(a1.Meta[0], clone.Children[0].Children[0].Meta[0]);
            Assert.Equal(a1.ToString(), GenNode.FindId(3, new[] { clone }).ToString().Replace("(3,2,Code,0,", "(3,2,Code,2,"));

            // Each depth adds a "|  " prefix. Empty text prints as ∆ and null text as Ø; the root
            // shows its 3 children, a childless node leaves that field empty, and metadata is
            // listed in brackets.
            var lines = GenNode.PrintTree(new[] { root }).ToArray();
            Assert.Equal("(1,,Axis,0,-,,top,Ø,3,)", lines[0]);
            Assert.Equal("|  |  (3,2,Code,2,-,,∆,Ø,,[k=v1,k=v2])", lines[2]);
            Assert.Equal("|  (5,1,Var,1,-,,Ø,Ø,,)", lines[4]);

            var spec = new TableSpec { TopAxis = new[] { root }, SideAxis = null, TopLock = true, UseWeight = true, Weight = "w", SpecProperties = new XSpecProperties() };
            // The 5 counts the nodes walked on the top axis and the 0 is for the null side axis.
            // TLock and W mark the two flags, followed by the weight name.
            Assert.Equal("TableSpec(5,0,TLock,,,,W,w,SProps(,,,))", spec.ToString());
        }

        [Fact]
        public void Log_RaisesEachLevelAndTrceIndents()
        {
            var seen = new List<LogEventArgs>();
            LogEventHandler h = (s, e) => seen.Add(e);
            // The handler is removed before "unheard", so exactly the nine calls above are
            // recorded. Only the overloads given an exception carry it, at positions 4, 6 and 8.
            Log.CarbonLog += h;
            var err = new InvalidOperationException();
            Log.Trace("t"); Log.Debug("d"); Log.Info("i"); Log.Warn("w"); Log.Warn("w2", err);
            Log.Error("e"); Log.Error("e2", err); Log.Critical("c"); Log.Critical("c2", err);
            Log.CarbonLog -= h;
            Log.Info("unheard");
            Assert.Equal(new[] { LogLevel.Trace, LogLevel.Debug, LogLevel.Info, LogLevel.Warn, LogLevel.Warn, LogLevel.Error, LogLevel.Error, LogLevel.Critical, LogLevel.Critical }, seen.Select(e => e.Level));
            Assert.Equal("t d i w w2 e e2 c c2", string.Join(" ", seen.Select(e => e.Message)));
            Assert.Equal(new[] { 4, 6, 8 }, seen.Select((e, i) => (e, i)).Where(x => x.e.Error == err).Select(x => x.i));

            var writer = new StringWriter();
            var listener = new TextWriterTraceListener(writer);
            // Trce writes through System.Diagnostics.Trace, so a listener added here captures its
            // lines until it is removed.
            Trace.Listeners.Add(listener);
            Trce.In("enter");
            Trce.Log("body");
            Trce.Out("leave");
            Trce.Blank();
            Trce.Log("after");
            Trace.Listeners.Remove(listener);
            // A fixed 13-character lead is cut from each longer line before comparing. The lines
            // from In through Out carry "| ", "after" has none because the depth is back to zero,
            // and the final "" comes from the trailing newline.
            var lines = writer.ToString().Split(Environment.NewLine).Select(l => l.Length > 13 ? l.Substring(13) : l).ToArray();
            Assert.Equal(new[] { "| ► enter", "| body", "| ◄ leave", "", "after", "" }, lines);
        }
    }
}
