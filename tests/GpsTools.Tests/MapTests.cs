/*
 * Integration tests of Map on a real Form: redraw and disposal, creating, finding, reordering and
 * deleting draw objects, view settings and point/position conversion, mouse hit-testing and
 * reopening a map file. Each test first draws the map through Show, then pumps messages with Pump
 * until an event handler sets a flag.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GpsShapeNET;
using GpsViewNET;
using Xunit;
using Position = GpsToolsNET.Position;

namespace GpsTools.Tests
{
    // Run alone, so the thread pool's count of idle threads tells when a map's worker ends.
    [CollectionDefinition("Forms", DisableParallelization = true)]
    public class MapCollection { }

    // A Map on a shown Form (under Xvfb). Each map is drawn once first, so its redraw worker runs
    // before the map is disposed.
    [Collection("Forms")]
    public class MapTests
    {
        /// <summary>
        /// Runs the message loop in 5 ms steps until done holds or 10 s pass, and returns the final
        /// check, so a timeout fails the assert.
        /// </summary>
        static bool Pump(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return done();
        }

        /// <summary>
        /// A shown 200×100 map; the handler is attached before Update so the first draw cannot be
        /// missed.
        /// </summary>
        static Map Show(Form form)
        {
            Map map = new Map { Width = 200, Height = 100 };
            form.Controls.Add(map);
            form.Show();
            bool drawn = false;
            map.OnDrawComplete += (s, e) => drawn = true;
            map.Update();
            Assert.True(Pump(() => drawn));
            return map;
        }

        /// <summary>
        /// Reads the map's internal ID of a draw object, for comparing objects by ID rather than by
        /// reference.
        /// </summary>
        static int Id(IDrawObject o) => Map.m_get_draw_object_handle(o);

        static void AssertAt(double latitude, double longitude, Position p)
        {
            // Both coordinates must agree to nine decimal places.
            Assert.Equal(latitude, p.Latitude, 9);
            Assert.Equal(longitude, p.Longitude, 9);
        }

        static int IdleThreads()
        {
            // The count of pool worker threads currently available; the IO count is ignored.
            ThreadPool.GetAvailableThreads(out int idle, out int io);
            return idle;
        }

        [Fact]
        public void UpdateRaisesDrawCompleteAndDisposeEndsTheWorker()
        {
            using (Form form = new Form())
            {
                Map map = Show(form);
                // The count is taken after the first draw, when the worker is already running; it
                // must rise once Dispose lets the worker end.
                int idle = IdleThreads();
                map.Dispose();
                Assert.True(Pump(() => IdleThreads() > idle));
                Assert.Throws<ObjectDisposedException>(() => map.Update());
                Assert.True(map.IsDisposed);
                Assert.False(form.Controls.Contains(map));
            }
        }

        [Fact]
        public void NewObjectsAreFoundByIdAndIndexUntilMovedOrDeleted()
        {
            using (Form form = new Form())
            using (Shape shape = new Shape())
            using (ShapeFile file = new ShapeFile())
            {
                Map map = Show(form);
                // One object of each of the seven kinds; indices follow creation order from 0.
                IDrawObject[] made = { map.NewIcon("car"), map.NewLine(), map.NewEllipse(), map.NewRectangle(),
                    map.NewLabel(), map.NewMapShape(shape), map.NewMapShapeFile(file, "roads") };
                for (int i = 0; i < made.Length; i++)
                {
                    Assert.Equal(i, map.GetIndex(made[i]));
                    Assert.Equal(Id(made[i]), Id(map.GetByID(Id(made[i]))));
                    Assert.Equal(Id(made[i]), Id(map.GetByIndex(i)));
                }

                map.SetIndex(made[6], 0);
                map.Delete(made[2]);
                Assert.Equal(new[] { 0, 1, 2, 3, 4, 5 }, new[] { made[6], made[0], made[1], made[3], made[4], made[5] }
                    .Select(map.GetIndex));
                Assert.Null(map.GetByID(Id(made[2])));
                // Only six objects remain, so index 6 is out of range and gives null.
                Assert.Null(map.GetByIndex(6));
            }
        }

        [Fact]
        public void ViewSettingsReadBackAndPointsAndPositionsInvert()
        {
            using (Form form = new Form())
            {
                Map map = Show(form);
                map.Position = new Position { Latitude = 59.5, Longitude = 18.25 };
                map.Zoom = 40;
                map.Rotation = 30;
                map.OffsetX = 7;
                map.OffsetY = -3;
                map.UpdateInterval = 250;
                AssertAt(59.5, 18.25, map.Position);
                Assert.Equal(new double[] { 40, 30, 7, -3, 250 },
                    new double[] { map.Zoom, map.Rotation, map.OffsetX, map.OffsetY, map.UpdateInterval });

                // (150, 20) lies away from the centre (100, 50) of the 200×100 view, so its
                // position differs from the map's.
                Position p = map.Point2Position(new GpsViewNET.Point(150, 20));
                Assert.NotEqual(59.5, p.Latitude, 3);
                Assert.NotEqual(18.25, p.Longitude, 3);
                // Position to point and back gives the same position again.
                AssertAt(p.Latitude, p.Longitude, map.Point2Position(map.Position2Point(p)));
            }
        }

        [Fact]
        public void MouseDownOnANewObjectRaisesObjectDownAndElsewhereMouseDown()
        {
            using (Form form = new Form())
            {
                Map map = Show(form);
                map.Position = new Position { Latitude = 10, Longitude = 20 };
                IDrawObject icon = map.NewIcon("car"), hit = null;
                Position objectAt = null, mapAt = null;
                map.OnObjectDown += (button, shift, position, point, obj) => { hit = obj; objectAt = position; };
                map.OnMouseDown += (button, shift, position, point) => mapAt = position;
                // Control's OnMouseDown raises MouseDown as a click does; Map's event of that name hides it.
                MethodInfo down = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);

                // the new icon lies at the view's centre, which shows the map's position
                down.Invoke(map, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 100, 50, 0) });
                // A press at the centre hits the icon, so only ObjectDown fires, carrying the
                // map's own position.
                Assert.Equal(Id(icon), Id(hit));
                AssertAt(10, 20, objectAt);
                Assert.Null(mapAt);

                // A press away from the icon misses it, so MouseDown fires with the position of
                // that point.
                down.Invoke(map, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 20, 80, 0) });
                Position expected = map.Point2Position(new GpsViewNET.Point(20, 80));
                AssertAt(expected.Latitude, expected.Longitude, mapAt);
            }
        }

        [Fact]
        public void OpenOfAMissingFileThrowsAndAClosedMapOpensAgain()
        {
            using (Form form = new Form())
            {
                Map map = Show(form);
                // A missing file is refused with error 10004 in brackets.
                Exception e = Assert.Throws<Exception>(() => map.Open("/no/such/file.map"));
                Assert.StartsWith("[10004] ", e.Message);
                map.Close();
                // After Close the map can open a file again, here the test assembly's own file,
                // and draws as before.
                map.Open(typeof(MapTests).Assembly.Location);
                bool drawn = false;
                map.OnDrawComplete += (s, a) => drawn = true;
                map.Update();
                Assert.True(Pump(() => drawn));
            }
        }
    }
}
