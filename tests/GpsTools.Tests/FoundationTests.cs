/*
 * Unit tests of the basic helpers: a refused license surfacing as an exception with a bracketed
 * error number, gtLinkedList ordering by position and by priority, and gtString's lenient number
 * parsing and substring extraction.
 */
using System;
using GpsToolsNET;
using Xunit;

namespace GpsTools.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void GateLicenseIsRefusedWithTheGateProgramsError()
        {
            // A made-up key is refused, and the error arrives as a plain Exception whose message
            // starts with the number in brackets.
            Exception e = Assert.Throws<Exception>(() => new License().GateLicense("user@example.com", "ABCD-1234"));
            Assert.StartsWith("[1001] ", e.Message);
            Assert.Contains("refused", e.Message);
        }

        /// <summary>
        /// Walks the list with its First/Next cursor, which gives null past the end, and collects
        /// the handles in list order.
        /// </summary>
        static int[] Handles(gtLinkedList list)
        {
            int[] handles = new int[list.Count()];
            int i = 0;
            for (gtObject obj = list.First(); obj != null; obj = list.Next())
                handles[i++] = obj.GetHandle();
            return handles;
        }

        [Fact]
        public void LinkedListInsertsByPositionAndPriorityAndRemovesByHandle()
        {
            gtObject a = new gtString("a"), b = new gtString("b"), c = new gtString("c"), d = new gtString("d");
            gtLinkedList list = new gtLinkedList();
            list.Insert(a);
            list.Insert(b);
            // Positions are 1-based: c at 1 goes in front and d at 2 after it, giving c, d, a, b,
            // so a's index is 3.
            list.Insert(c, 1);
            list.Insert(d, 2);
            Assert.Equal(new[] { c.GetHandle(), d.GetHandle(), a.GetHandle(), b.GetHandle() }, Handles(list));
            Assert.Equal(3, list.GetIndexByHandle(a.GetHandle()));

            Assert.True(list.Remove(d.GetHandle()));
            Assert.False(list.Remove(d.GetHandle()));
            Assert.Equal(new[] { c.GetHandle(), a.GetHandle(), b.GetHandle() }, Handles(list));
            Assert.Null(list.GetByHandle(d.GetHandle()));

            gtLinkedList queue = new gtLinkedList();
            // With the third argument true, the second is a priority: lower values come first and
            // equal ones keep insertion order, so a (5) stays ahead of c (5).
            queue.Insert(a, 5, true);
            queue.Insert(b, 1, true);
            queue.Insert(c, 5, true);
            queue.Insert(d, 3, true);
            Assert.Equal(new[] { b.GetHandle(), d.GetHandle(), a.GetHandle(), c.GetHandle() }, Handles(queue));
        }

        [Fact]
        public void StringNumbersAndMidOnGoodAndBadText()
        {
            // Parsing reads the leading digits only: "42abc" gives 42, and the minus sign is not
            // taken, so "-3" gives 0.
            Assert.Equal(42, new gtString("42abc").ToInt());
            Assert.Equal(0, new gtString("-3").ToInt());
            Assert.Equal(4807.038, new gtString("4807.038").ToDouble());
            Assert.Equal(0.0, new gtString("N/A").ToDouble());
            Assert.Equal(0.0, new gtString("").ToDouble());
            // Mid is 0-based: three characters from index 3 give "GGA", and without a count it
            // runs to the end.
            Assert.Equal("GGA", new gtString("$GPGGA,1").Mid(3, 3).TString());
            Assert.Equal("1", new gtString("$GPGGA,1").Mid(7).TString());
            Assert.Null(new gtString("$GP").Mid(5, 2));
        }
    }
}
