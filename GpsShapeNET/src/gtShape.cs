/*
 * Stores a geographic shape as a list of parts, each an ordered run of nodes with X, Y, Z and M
 * values, and answers geometric questions about it such as point-in-shape tests, closest node or
 * segment, polygon validity and bounding boxes. A shape uses one of two storages: a fixed raw
 * buffer whose current part is reached through a pointer, or a growable linked list of gtDBManager
 * part stores that is created lazily on first use. A shared cursor (current part, current node,
 * cached node coordinates) is moved by the queries and put back afterwards, so every public method
 * takes the object lock first. A modification counter versions the shape so derived results can be
 * cached until the next change.
 */
using System;

namespace GpsShapeNET {
    internal unsafe partial class gtShape : GpsToolsNET.gtObject {
        /// <summary>
        /// Identifier carried with the shape; only a change of value counts as a modification.
        /// </summary>
        private int m_iShapeID;
        /// <summary>
        /// Chooses the storage mode: true reads the raw buffer, false uses the lazily built part
        /// list.
        /// </summary>
        private bool m_bFixedShape;
        /// <summary>
        /// Raw storage for fixed shapes; not used when the part list is active.
        /// </summary>
        private byte* m_pFixedDB;
        /// <summary>
        /// Current part inside the fixed buffer; its first int is read as that part's node count.
        /// </summary>
        private gtPartInfo* m_pCurrentPart;
        private int m_iFixedPartCount;
        private int m_iFixedNodeCount;
        private bool m_bDBInitiated;
        /// <summary>
        /// Record store of the current part in dynamic mode; m_init_db creates the first one.
        /// </summary>
        private gtDBManager m_pPartDBManager;
        /// <summary>
        /// Cached coordinates of the node under the cursor; the getters return these without
        /// touching storage.
        /// </summary>
        private double m_dNodeCoordX;
        private double m_dNodeCoordY;
        private double m_dNodeCoordZ;
        private double m_dNodeCoordM;
        private int m_iCurrentNodeIndex;
        private int m_iCurrentPartIndex;
        /// <summary>
        /// Bounding box over all nodes; IsInside(x, y) rejects points outside it before scanning
        /// any part.
        /// </summary>
        private double m_dMinX;
        private double m_dMaxX;
        private double m_dMinY;
        private double m_dMaxY;
        private double m_dMinZ;
        private double m_dMaxZ;
        private double m_dMinM;
        private double m_dMaxM;
        private bool m_bNodeDirty;
        /// <summary>
        /// One entry per part in dynamic mode, each a gtDBManager holding that part's nodes.
        /// </summary>
        private gtLinkedList m_pPartList;
        /// <summary>
        /// Datum or grid that node coordinates are expressed in; positions are converted to match
        /// it.
        /// </summary>
        private gtPosition m_pTemplatePosition;
        private gtPosition m_pNodePosition;
        private int m_iNodeID;
        private int m_iNodeIDCounter;
        private int m_iTotalNodeCount;
        private bool m_bShapeIsEmpty;
        private bool m_bShapeIsPixel;
        private bool m_bNewNode;
        private bool m_bIsPartOK;
        private int m_iNodeCount;
        private int m_part_size;
        private int m_shape_size;
        /// <summary>
        /// Version counter bumped by m_make_dirty; cached results store the value they were
        /// computed at.
        /// </summary>
        private int m_modified_count;
        private bool m_is_polygon;
        /// <summary>
        /// Value of m_modified_count when m_is_polygon was last computed; equality means the cache
        /// is current.
        /// </summary>
        private int m_is_polygon_modified_count;
        private double m_area;
        private int m_area_modified_count;
        private double m_distance;
        private int m_distance_modified_count;
        private double m_x;

        /// <summary>
        /// Exposes the object lock so a caller can hold it across several calls and keep the shared
        /// cursor from moving between them.
        /// </summary>
        public void LockObject() {
            
            EnterLock();
        }

        public void UnlockObject() {
            
            ExitLock();
        }
        
        /// <summary>
        /// Read without the lock; the flag is fixed by the storage mode.
        /// </summary>
        public bool GetFixedSize() {
            return m_bFixedShape;
        }

        /// <summary>
        /// Checks that the shape is a clean polygon: every part closed with at least four nodes (a
        /// triangle plus the repeated first node), no part crossing itself or another part, and
        /// each ring wound to match its nesting depth. The result is cached against
        /// m_modified_count, and the cursor is restored before returning.
        /// </summary>
        public bool IsCleanPolygon() {
            EnterLock();
            m_clear_err();
            if (!m_bFixedShape && !m_bDBInitiated) m_init_db();
            // Cache hit: nothing changed since the last evaluation, so the stored answer is
            // returned.
            if (m_is_polygon_modified_count == m_modified_count) { ExitLock(); return m_is_polygon; }
            m_is_polygon = true;
            int orig_node = GetNodeIndex();
            int orig_part = GetPartIndex();
            int num_of_parts = GetPartCount();
            for (int part = 0; ((part < num_of_parts) && m_is_polygon); part++) {
                SetPartIndex(part);
                if (!m_is_part_closed()) { m_is_polygon = false; break; }
                if (GetNodeCount() < 4) { m_is_polygon = false; break; }
                // part1 also takes the value of part, so each part is tested against itself as
                // well as against every other part.
                for (int part1 = 0; ((part1 < num_of_parts) && m_is_polygon); part1++) m_is_polygon = !m_are_parts_intersecting(this, this, part, part1);
            }
            // Nesting pass: counts how many other parts contain this part's first node, which
            // gives its depth.
            if (m_is_polygon) {
                for (int part = 0; ((part < num_of_parts) && m_is_polygon); part++) {
                    int intersections = 0;
                    for (int part1 = 0; ((part1 < num_of_parts) && m_is_polygon); part1++)
                        if (part != part1) {
                            SetPartIndex(part);
                            SetNodeIndex(0);
                            double x = GetX();
                            double y = GetY();
                            SetPartIndex(part1);
                            if (m_is_inside_part(x, y)) intersections++;
                        }
                    SetPartIndex(part);
                    // m_part_area returns a signed area that is positive for a counter-clockwise
                    // ring.
                    bool is_counter_clockwise = (m_part_area() >= 0);
                    // An odd count means the part lies inside another, so it is a hole and must
                    // run clockwise. An even count means it is an outer ring and must run
                    // counter-clockwise. For example, a square inside one outer square counts 1
                    // and must have negative area.
                    if ((intersections % 2) == 1) {
                        if (is_counter_clockwise) m_is_polygon = false;
                    } else {
                        if (!is_counter_clockwise) m_is_polygon = false;
                    }                    
                }
            }
            // Puts the cursor back where the caller left it, since the passes above moved it.
            SetPartIndex(orig_part);
            SetNodeIndex(orig_node);
            m_is_polygon_modified_count = m_modified_count;
            bool rval = m_is_polygon;
            ExitLock();
            return rval;
        }

        /// <summary>
        /// Converts pos into the shape's datum or grid, then tests it with the coordinate overload.
        /// The lock is entered again by that overload on the same thread.
        /// </summary>
        public bool IsInside(gtPosition pos) {
            EnterLock();
            m_clear_err();
            gtPosition pos2 = m_make_same_datum_or_grid(pos);
            // On conversion failure any converted copy is released, and destroyed when its
            // reference count reaches zero, and the point is reported as outside.
            if (m_err_num != 0) { if (pos2 != null) if (pos2.ReleaseObject() == 0) { pos2.__dtor(); pos2 = null; } ExitLock(); return false; }
            bool rval;
            // A gridded template means coordinates are easting and northing; otherwise they are
            // longitude and latitude in decimal degrees.
            if (m_pTemplatePosition.GetGrid() != 0) rval = IsInside(pos2.GetEasting(), pos2.GetNorthing());
            else rval = IsInside(pos2.GetLongitudeDecDeg(), pos2.GetLatitudeDecDeg());
            if (pos2 != null) if (pos2.ReleaseObject() == 0) { pos2.__dtor(); pos2 = null; }
            ExitLock();
            return rval;
        }

        /// <summary>
        /// Even-odd point-in-shape test across all parts. Each part containing the point flips the
        /// result, so a point inside an outer ring and one hole ends up outside.
        /// </summary>
        public bool IsInside(double x, double y) {
            EnterLock();
            m_clear_err();
            // The comparisons are strict, so a point lying exactly on the bounding box edge is
            // reported as outside.
            if ((x >= m_dMaxX) || (x <= m_dMinX) || (y >= m_dMaxY) || (y <= m_dMinY)) { ExitLock(); return false; }
            int orig_part = GetPartIndex();
            int orig_node = GetNodeIndex();
            int parts = GetPartCount();
            bool delete_node = false;
            bool inside = false;
            for (int part = 0; part < parts; part++) {
                SetPartIndex(part);
                int nodes = GetNodeCount();
                if (nodes > 0) {
                    SetNodeIndex(0);
                    double x1 = GetX();
                    double y1 = GetY();
                    // Parts with three or more nodes that do not end on their first node are
                    // closed for the test by appending a copy of the first node. The copy is
                    // deleted again right after the test.
                    if (nodes >= 3) {                    
                        // Index -1 selects the last node of the part, here and in the other
                        // helpers.
                        SetNodeIndex(-1);
                        bool closed = (GetX() == x1 && GetY() == y1);
                        if (!closed) {
                            NewNode(-1);
                            SetNode(x1, y1, 0, 0);
                            delete_node=true;
                        }
                    }
                }
                if (m_is_inside_part(x, y)) inside = !inside;
                // Removes the temporary closing node so the part's stored nodes are unchanged, and
                // clears the flag for the next part.
                if (delete_node) {
                    SetNodeIndex(-1);
                    DeleteNode();
                    delete_node = false;
                }
            }
            SetPartIndex(orig_part);
            SetNodeIndex(orig_node);
            ExitLock();
            return inside;
        }

        public double GetX() {
            EnterLock();
            m_clear_err();
            double val = m_dNodeCoordX;
            ExitLock();
            return val;
        }

        public double GetY() {
            EnterLock();
            m_clear_err();
            double val = m_dNodeCoordY;
            ExitLock();
            return val;
        }
        
        public double GetZ() {
            EnterLock();
            m_clear_err();
            double val = m_dNodeCoordZ;
            ExitLock();
            return val;
        }

        public double GetM() {
            EnterLock();
            m_clear_err();
            double val = m_dNodeCoordM;
            ExitLock();
            return val;
        }

        /// <summary>
        /// Shape-level getters and setters that are meaningful for dynamic shapes build the part
        /// list first, if needed.
        /// </summary>
        public int GetShapeID() {
            EnterLock();
            m_clear_err();
            if (!m_bFixedShape && !m_bDBInitiated) m_init_db();
            int val = m_iShapeID;
            ExitLock();
            return val;
        }

        public void SetShapeID(int shapeID) {
            EnterLock();
            m_clear_err();
            if (!m_bFixedShape && !m_bDBInitiated) m_init_db();
            // Setting the same ID is a no-op and does not bump the modification counter.
            if (m_iShapeID == shapeID) ExitLock();
            else {
                m_iShapeID = shapeID;
                m_make_dirty();
                ExitLock();
            }
        }
        
        public int GetNodeIndex() {
            EnterLock();
            m_clear_err();
            int val = m_iCurrentNodeIndex;
            ExitLock();
            return val;
        }
        
        public int GetPartIndex() {
            EnterLock();
            m_clear_err();
            int val = m_iCurrentPartIndex;
            ExitLock();
            return val;
        }

        /// <summary>
        /// Delegates directly to SetPosition without taking the lock here.
        /// </summary>
        public void SetNode(gtPosition pos) {
            m_clear_err();
            SetPosition(pos);
        }
        /// <summary>
        /// Reads all four coordinates under a single lock, so they come from one node even if
        /// another thread moves the cursor.
        /// </summary>
        public void GetNode(ref double x, ref double y, ref double z, ref double m) {
            EnterLock();
            m_clear_err();
            x = m_dNodeCoordX;
            y = m_dNodeCoordY;
            z = m_dNodeCoordZ;
            m = m_dNodeCoordM;
            ExitLock();
        }

        /// <summary>
        /// Same pattern as IsInside(pos): convert to the shape's datum or grid, delegate by
        /// coordinates, release the converted copy. Returns 0 when conversion fails.
        /// </summary>
        public double FindClosestNode(gtPosition pos) {
            EnterLock();
            m_clear_err();
            gtPosition pos2 = m_make_same_datum_or_grid(pos);
            if (m_err_num != 0) { if (pos2 != null) if (pos2.ReleaseObject() == 0) { pos2.__dtor(); pos2 = null; } ExitLock(); return 0; }
            double rval;
            if (m_pTemplatePosition.GetGrid() != 0) rval = FindClosestNode(pos2.GetEasting(), pos2.GetNorthing());
            else rval = FindClosestNode(pos2.GetLongitudeDecDeg(), pos2.GetLatitudeDecDeg());
            if (pos2 != null) if (pos2.ReleaseObject() == 0) { pos2.__dtor(); pos2 = null; }
            ExitLock();
            return rval;
        }
        /// <summary>
        /// Segment counterpart of FindClosestNode(pos); returns 0 when conversion fails.
        /// </summary>
        public double FindClosestVector(gtPosition pos) {
            EnterLock();
            m_clear_err();
            gtPosition pos2 = m_make_same_datum_or_grid(pos);
            if (m_err_num != 0) { if (pos2 != null) if (pos2.ReleaseObject() == 0) { pos2.__dtor(); pos2 = null; } ExitLock(); return 0; }
            double rval;
            if (m_pTemplatePosition.GetGrid() != 0) rval = FindClosestVector(pos2.GetEasting(), pos2.GetNorthing());
            else rval = FindClosestVector(pos2.GetLongitudeDecDeg(), pos2.GetLatitudeDecDeg());
            if (pos2 != null) if (pos2.ReleaseObject() == 0) { pos2.__dtor(); pos2 = null; }
            ExitLock();
            return rval;
        }

        public int GetModifiedCount() {
            EnterLock();
            m_clear_err();
            int val = m_modified_count;
            ExitLock();
            return val;
        }
        
        public int GetTotalNodeCount() {
            EnterLock();
            m_clear_err();
            int val = m_iTotalNodeCount;
            ExitLock();
            return val;
        }

        /// <summary>
        /// Node count of the current part only. Fixed mode returns 0 unless m_bIsPartOK; dynamic
        /// mode counts records in the current part store.
        /// </summary>
        public int GetNodeCount() {
            EnterLock();
            m_clear_err();
            int val = 0;
            if (m_bFixedShape) { if (m_bIsPartOK) val = *(int*)m_pCurrentPart; }
            else {
                if (!m_bDBInitiated) m_init_db();
                val = m_pPartDBManager.GetRecordCount();
            }
            ExitLock();
            return val;
        }

        /// <summary>
        /// Fixed mode reports the stored part count; dynamic mode counts entries in the part list.
        /// </summary>
        public int GetPartCount() {
            EnterLock();
            m_clear_err();
            int val;
            if (m_bFixedShape) val = m_iFixedPartCount;
            else {
                if (!m_bDBInitiated) m_init_db();
                val = m_pPartList.Count();
            }
            ExitLock();
            return val;
        }

        /// <summary>
        /// Adds a reference to the returned template, so the caller owns one reference and must
        /// release it.
        /// </summary>
        public gtPosition GetDatumGridTemplate() {
            EnterLock();
            m_clear_err();
            if (!m_bFixedShape && !m_bDBInitiated) m_init_db();
            if (m_pTemplatePosition != null) m_pTemplatePosition.AddReference();
            gtPosition val = m_pTemplatePosition;
            ExitLock();
            return val;
        }
        
        /// <summary>
        /// The new template gets its reference before the old one is released. When pos is the
        /// current template, the object therefore cannot be destroyed during the swap.
        /// </summary>
        public void SetDatumGridTemplate(gtPosition pos) {
            EnterLock();
            m_clear_err();
            if (!m_bFixedShape) if (!m_bDBInitiated) m_init_db();
            if (pos != null) pos.AddReference();
            if (m_pTemplatePosition != null) {
                if (m_pTemplatePosition.ReleaseObject() == 0) { m_pTemplatePosition.__dtor(); m_pTemplatePosition = null; }
                m_pTemplatePosition = null;
            }
            m_pTemplatePosition = pos;
            m_make_dirty();
            ExitLock();
        }

        public bool GetPixelShape() {
            EnterLock();
            m_clear_err();
            if (!m_bFixedShape && !m_bDBInitiated) m_init_db();
            bool val = m_bShapeIsPixel;
            ExitLock();
            return val;
        }
        /// <summary>
        /// Only a real change of the flag counts as a modification.
        /// </summary>
        public void SetPixelShape(bool pixelShape) {
            EnterLock();
            m_clear_err();
            if (!m_bFixedShape && !m_bDBInitiated) m_init_db();
            if (m_bShapeIsPixel != pixelShape) { m_bShapeIsPixel = pixelShape; m_make_dirty(); }
            ExitLock();
        }

        public int GetNodeID() {
            EnterLock();
            m_clear_err();
            if (!m_bFixedShape && !m_bDBInitiated) m_init_db();
            int val = m_iNodeID;
            ExitLock();
            return val;
        }

        // Internal functions/subroutines.

        private void m_init() {            
            // Called to set defaults. m_modified_count starts at 1 while the cache counters start
            // at 0, so the first IsCleanPolygon call always computes instead of reading a stale
            // cache.
            m_bDBInitiated = false;
            m_bIsPartOK = false;
            m_iShapeID = 0;
            m_modified_count = 1;
            m_pPartDBManager = null;
            m_pPartList = null;            
            m_bShapeIsPixel = false;
            m_bNewNode = false;
            m_iTotalNodeCount = 0;
            m_dNodeCoordX = 0;
            m_dNodeCoordY = 0;
            m_dNodeCoordZ = 0;
            m_dNodeCoordM = 0;
            m_iCurrentNodeIndex = 0;
            m_iCurrentPartIndex = 0;
            m_dMinX = 0;
            m_dMaxX = 0;
            m_dMinY = 0;
            m_dMaxY = 0;
            m_dMinZ = 0;
            m_dMaxZ = 0;
            m_dMinM = 0;
            m_dMaxM = 0;
            m_iNodeID = 0;
            m_iNodeIDCounter = 1;
            m_pNodePosition = null;
            m_pTemplatePosition = null;
            m_is_polygon = false;
            m_is_polygon_modified_count = 0;
            m_area = 0;
            m_area_modified_count = 0;
            m_distance = 0;
            m_distance_modified_count = 0;
            m_bNodeDirty = false;
            m_bShapeIsEmpty = true;
            m_iNodeCount = 0;
            m_bFixedShape = false;
            m_pFixedDB = null;
            m_pCurrentPart = null;
            m_iFixedPartCount = 0;
            m_iFixedNodeCount = 0;
            m_part_size = 12;
            m_shape_size = 40;
        }
        /// <summary>
        /// Builds the dynamic storage on first use: a part list holding one empty part store, with
        /// part 0 selected and marked usable. Guarded by m_bDBInitiated, so repeated calls do
        /// nothing.
        /// </summary>
        private void m_init_db() {
            if (!m_bDBInitiated) {
                m_pPartList = new gtLinkedList();
                m_pPartDBManager = new gtDBManager(m_shape_size, 20, 50, 100);
                m_pPartList.Insert((GpsToolsNET.gtObject)m_pPartDBManager, -1);
                m_iCurrentPartIndex = 0;                
                m_bIsPartOK = true;
                m_bDBInitiated = true;
                m_make_dirty();
            }        
        }
        /// <summary>
        /// Resets the cursor, counts, bounds and cached polygon result, and releases the node and
        /// template positions. The part list and fixed buffer are left as they are.
        /// </summary>
        private void m_close() {
            m_iShapeID = 0;
            m_bNewNode = false;
            m_iTotalNodeCount = 0;
            m_iNodeCount = 0;
            m_dNodeCoordX = 0;
            m_dNodeCoordY = 0;
            m_dNodeCoordZ = 0;
            m_dNodeCoordM = 0;
            m_iCurrentNodeIndex = 0;
            m_iCurrentPartIndex = 0;
            m_dMinX = 0;
            m_dMaxX = 0;
            m_dMinY = 0;
            m_dMaxY = 0;
            m_dMinZ = 0;
            m_dMaxZ = 0;
            m_dMinM = 0;
            m_dMaxM = 0;
            m_iNodeID = 0;
            m_iNodeIDCounter = 1;
            if (m_pNodePosition != null) {
                if (m_pNodePosition.ReleaseObject() == 0) { m_pNodePosition.__dtor(); }
                m_pNodePosition = null;
            }
            if (m_pTemplatePosition != null) {
                if (m_pTemplatePosition.ReleaseObject() == 0) { m_pTemplatePosition.__dtor(); m_pTemplatePosition = null; }                
                m_pTemplatePosition = null;
            }
            m_is_polygon = false;
            m_is_polygon_modified_count = 0;
            m_bNodeDirty = false;
            m_bShapeIsEmpty = true;
        }
        /// <summary>
        /// Rebuilds the bounding box over every node of every part. The box is seeded from the
        /// cached node coordinates after part 0 is selected, so no sentinel values are needed. The
        /// cursor is restored at the end through m_select_part and m_select_node.
        /// </summary>
        private void m_recalculate_bounding_box(bool x, bool y, bool z, bool m) {
            int orig_part = GetPartIndex();
            int orig_node = GetNodeIndex();
            SetPartIndex(0);
            m_dMinX = m_dNodeCoordX;
            m_dMaxX = m_dNodeCoordX;
            m_dMinY = m_dNodeCoordY;
            m_dMaxY = m_dNodeCoordY;
            m_dMinZ = m_dNodeCoordZ;
            m_dMaxZ = m_dNodeCoordZ;
            m_dMinM = m_dNodeCoordM;
            m_dMaxM = m_dNodeCoordM;
            int num_of_parts = GetPartCount();
            for (int part = 0; part < num_of_parts; part++) {
                SetPartIndex(part);
                int num_of_nodes = GetNodeCount();
                for (int node = 0; node < num_of_nodes; node++) {
                    SetNodeIndex(node);
                    if (m_dNodeCoordX < m_dMinX) m_dMinX = m_dNodeCoordX;
                    if (m_dNodeCoordX > m_dMaxX) m_dMaxX = m_dNodeCoordX;
                    if (m_dNodeCoordY < m_dMinY) m_dMinY = m_dNodeCoordY;
                    if (m_dNodeCoordY > m_dMaxY) m_dMaxY = m_dNodeCoordY;
                    if (m_dNodeCoordZ < m_dMinZ) m_dMinZ = m_dNodeCoordZ;
                    if (m_dNodeCoordZ > m_dMaxZ) m_dMaxZ = m_dNodeCoordZ;
                    if (m_dNodeCoordM < m_dMinM) m_dMinM = m_dNodeCoordM;
                    if (m_dNodeCoordM > m_dMaxM) m_dMaxM = m_dNodeCoordM;
                }
            }
            m_select_part(orig_part);
            m_select_node(orig_node);
            return;
        }
        /// <summary>
        /// Scans the current part and raises the axis flag for each axis where some node sits
        /// exactly on the box minimum or maximum. Those are the axes whose extent depends on this
        /// part. Flags are only ever set to true, so the caller must start them at false. The
        /// return value is true when any axis matched.
        /// </summary>
        private bool m_check_bounding(bool* x, bool* y, bool* z, bool* m) {
            bool val = false;
            int orig_node = GetNodeIndex();
            int num_of_nodes = GetNodeCount();
            for (int node = 0; node < num_of_nodes; node++) {
                SetNodeIndex(node);
                if (m_dNodeCoordX == m_dMinX || m_dNodeCoordX == m_dMaxX) { val = true; *x = true; }
                if (m_dNodeCoordY == m_dMinY || m_dNodeCoordY == m_dMaxY) { val = true; *y = true; }
                if (m_dNodeCoordZ == m_dMinZ || m_dNodeCoordZ == m_dMaxZ) { val = true; *z = true; }
                if (m_dNodeCoordM == m_dMinM || m_dNodeCoordM == m_dMaxM) { val = true; *m = true; }
            }
            m_select_node(orig_node);
            return val;
        }
        /// <summary>
        /// Overwrites the stored box with the given values, without checking them against the
        /// nodes.
        /// </summary>
        private void m_set_bounding_box(double Xmin, double Xmax, double Ymin, double Ymax, double Zmin, double Zmax, double Mmin, double Mmax) {
            m_dMinX = Xmin;
            m_dMaxX = Xmax;
            m_dMinY = Ymin;
            m_dMaxY = Ymax;
            m_dMinZ = Zmin;
            m_dMaxZ = Zmax;
            m_dMinM = Mmin;
            m_dMaxM = Mmax;
            return;
        }
        /// <summary>
        /// Computes the box over parts startpart through stoppart inclusive and writes it through
        /// the pointers, leaving the stored box untouched. Seeding comes from the cached node after
        /// startpart is selected. Only the node index is restored afterwards, so stoppart is the
        /// part left selected.
        /// </summary>
        private void m_get_bounding_box(int startpart, int stoppart, double* xmin, double* xmax, double* ymin, double* ymax, double* zmin, double* zmax, double* mmin, double* mmax) {
            int orig_node = m_iCurrentNodeIndex;
            SetPartIndex(startpart);
            *xmin = m_dNodeCoordX;
            *xmax = m_dNodeCoordX;
            *ymin = m_dNodeCoordY;
            *ymax = m_dNodeCoordY;
            *zmin = m_dNodeCoordZ;
            *zmax = m_dNodeCoordZ;
            *mmin = m_dNodeCoordM;
            *mmax = m_dNodeCoordM;
            for (int part = startpart; part <= stoppart; part++) {
                SetPartIndex(part);
                int num_of_nodes = GetNodeCount();
                for (int node = 0; node < num_of_nodes; node++) {
                    SetNodeIndex(node);
                    if (m_dNodeCoordX < *xmin) *xmin = m_dNodeCoordX;
                    if (m_dNodeCoordX > *xmax) *xmax = m_dNodeCoordX;
                    if (m_dNodeCoordY < *ymin) *ymin = m_dNodeCoordY;
                    if (m_dNodeCoordY > *ymax) *ymax = m_dNodeCoordY;
                    if (m_dNodeCoordZ < *zmin) *zmin = m_dNodeCoordZ;
                    if (m_dNodeCoordZ > *zmax) *zmax = m_dNodeCoordZ;
                    if (m_dNodeCoordM < *mmin) *mmin = m_dNodeCoordM;
                    if (m_dNodeCoordM > *mmax) *mmax = m_dNodeCoordM;
                }
            }
            m_iCurrentNodeIndex = orig_node;
            m_select_node(m_iCurrentNodeIndex);
            return;
        }
        /// <summary>
        /// Copies the source's pixel flag, cursor coordinates and total node count, then marks
        /// storage as initialised. Later lazy initialisation is therefore skipped, so the caller
        /// must already have set up the part storage.
        /// </summary>
        private void m_copy_state_info(gtShape pSrcShape) {
            m_bShapeIsPixel = pSrcShape.GetPixelShape();
            m_dNodeCoordX = pSrcShape.GetX();
            m_dNodeCoordY = pSrcShape.GetY();
            m_dNodeCoordZ = pSrcShape.GetZ();
            m_dNodeCoordM = pSrcShape.GetM();
            m_iTotalNodeCount = pSrcShape.GetTotalNodeCount();
            m_bDBInitiated = true;
            return;
        }
        private void m_make_dirty() {
            m_modified_count++;
        }

        /// <summary>
        /// Two positions match only when both are gridded on the same grid, or both are geographic
        /// on the same datum. A null position or a mix of gridded and geographic gives false.
        /// </summary>
        private bool m_is_same_datum_or_grid(gtPosition pos1, gtPosition pos2) {            
            bool bOk = false;
            if (pos1 != null && pos2 != null) {
                if (pos1.GetGrid() != 0 && pos2.GetGrid() != 0) bOk = pos1.IsSameGrid(pos2);
                else if (pos1.GetGrid() == 0 && pos2.GetGrid() == 0) bOk = pos1.IsSameDatum(pos2);
            }
            return bOk;
        }        
        /// <summary>
        /// Compares this shape's template with another shape's. Two shapes with no template match;
        /// a shape with a template never matches one without.
        /// </summary>
        private bool m_is_same_shape_type(gtShape shape) {
            if (shape == null) return false;
            bool val = false;            
            // GetDatumGridTemplate adds a reference to the template it returns; it is released
            // once the types are compared.
            gtPosition pos1 = shape.GetDatumGridTemplate();
            if (pos1 == null) {
                if (m_pTemplatePosition == null) val = true;
            } else if (m_pTemplatePosition != null) {
                short this_grid = m_pTemplatePosition.GetGrid();
                short other_grid = pos1.GetGrid();
                if (this_grid != 0) { if (other_grid != 0) val = m_pTemplatePosition.IsSameGrid(pos1); }
                else { if (other_grid == 0) val = m_pTemplatePosition.IsSameDatum(pos1); }
            }
            if (pos1 != null && pos1.ReleaseObject() == 0) pos1.__dtor();
            return val;
        }
        /// <summary>
        /// Tests whether segment 1 (x1p1,y1p1)-(x2p1,y2p1) crosses segment 2
        /// (x1p2,y1p2)-(x2p2,y2p2). v1_state and v2_state carry a side value (0 none, 1 or 2 from
        /// the sign of a cross product) from one call to the next along consecutive segments. A
        /// touch at one segment's end can then be judged as a pass-through or a bounce when the
        /// next segment starts there.
        /// </summary>
        private bool m_is_intersecting(double x1p1, double y1p1, double x2p1, double y2p1, double x1p2, double y1p2, double x2p2, double y2p2, int* v1_state, int* v2_state) {
            int s1 = *v1_state;
            int s2 = *v2_state;            
            bool bOk = false;
            double m1p1;
            double m1p2;
            bool bSwitch1 = false;
            bool bSwitch2 = false;
            double x2m1 = x2p1 - x1p1;
            double y2m1 = y2p1 - y1p1;
            // A zero-length segment has no direction and never intersects; the carried states are
            // left unchanged on this return.
            if (x2m1 == 0 && y2m1 == 0) return false;
            // Each segment is written along its dominant axis: y = m*x + b when |dx| > |dy|,
            // otherwise x = m*y + b (bSwitch). The slope magnitude therefore never exceeds 1, and
            // vertical lines need no special case.
            if ((x2m1 < 0 ? -x2m1 : x2m1) > (y2m1 < 0 ? -y2m1 : y2m1)) {
                m1p1 = y2m1 / x2m1;
                m1p2 = y1p1 - m1p1 * x1p1;
            } else {
                bSwitch1 = true;
                m1p1 = x2m1 / y2m1;
                m1p2 = x1p1 - m1p1 * y1p1;
            }
            double x2m2 = x2p2 - x1p2;
            double y2m2 = y2p2 - y1p2;
            if (x2m2 == 0 && y2m2 == 0) return false;
            double mm2p1;
            double mm2p2;
            if ((x2m2 < 0 ? -x2m2 : x2m2) > (y2m2 < 0 ? -y2m2 : y2m2)) {
                mm2p1 = y2m2 / x2m2;
                mm2p2 = y1p2 - mm2p1 * x1p2;
            } else {
                bSwitch2 = true;
                mm2p1 = x2m2 / y2m2;
                mm2p2 = x1p2 - mm2p1 * y1p2;
            }
            int prev_v1_state = 0;
            int prev_v2_state = 0;
            // Equal slopes in the same form mean the lines are parallel. A line in one form cannot
            // be parallel to a line in the other, because their slopes lie on opposite sides of 1
            // in magnitude. Parallel segments never return true here; only the carried states are
            // updated.
            if (bSwitch1 == bSwitch2 && m1p1 == mm2p1) {
                if (m1p2 == mm2p2) {
                    // Collinear overlap is judged on x alone. If one segment's end lies strictly
                    // within the other's x-range, the incoming states are carried on.
                    if ((x2p1 < (x1p2 > x2p2 ? x1p2 : x2p2)) && (x2p1 > (x1p2 < x2p2 ? x1p2 : x2p2))) { prev_v1_state = s1; prev_v2_state = s2; }
                    if ((x2p2 < (x1p1 > x2p1 ? x1p1 : x2p1)) && (x2p2 > (x1p1 < x2p1 ? x1p1 : x2p1))) { prev_v1_state = s1; prev_v2_state = s2; }
                    // Both segments end at the same x. A side known for only one segment is given
                    // the opposite side for the other.
                    if (x2p1 == x2p2) {
                        if (s1 == 0) {
                            if (s2 != 0) {
                                prev_v1_state = ((s2 == 1) ? 2 : 1);
                                prev_v2_state = s2;
                            }
                        } else {
                            prev_v2_state = ((s1 == 2) ? 1 : 2);
                            prev_v1_state = s1;
                        }
                    }
                }
            } else {
                double x;
                double y;
                if (!bSwitch1) {
                    if (!bSwitch2) {
                        // Both in y-on-x form: m1*x + b1 = m2*x + b2 gives x = (b1 - b2) / (m2 -
                        // m1).
                        x = (m1p2 - mm2p2) / (mm2p1 - m1p1);
                        y = x * m1p1 + m1p2;
                    } else {
                        // Mixed forms: the denominator 1 - m2*m1 cannot be zero because one slope
                        // is below 1 in magnitude and the other at most 1.
                        y = (mm2p2 * m1p1 + m1p2) / (1 - mm2p1 * m1p1);
                        x = y * mm2p1 + mm2p2;
                    }
                } else {
                    if (bSwitch2) {
                        y = (m1p2 - mm2p2) / (mm2p1 - m1p1);
                        x = y * m1p1 + m1p2;
                    } else {
                        y = (mm2p1 * m1p2 + mm2p2) / (1 - mm2p1 * m1p1);
                        x = y * m1p1 + m1p2;
                    }
                }
                // Exact matches of the crossing point against each endpoint: 1 = end of segment 1,
                // 2 = end of segment 2, 3 = start of segment 1, 4 = start of segment 2.
                bool bIsInterser1 = ((x == x2p1 && y == y2p1) ? true : false);
                bool bIsInterser2 = ((x == x2p2 && y == y2p2) ? true : false);
                bool bIsInterser3 = ((x == x1p1 && y == y1p1) ? true : false);
                bool bIsInterser4 = ((x == x1p2 && y == y1p2) ? true : false);            
                bool bIsInterser = false;
                bool bIsInterserLines = false;
                // bIsInterser means the crossing lies within segment 1's extent, and
                // bIsInterserLines means within segment 2's. A point on both lines and inside both
                // boxes lies on both segments.
                if ((x <= (x1p1 > x2p1 ? x1p1 : x2p1)) && (x >= (x1p1 < x2p1 ? x1p1 : x2p1)) && (y <= (y1p1 > y2p1 ? y1p1 : y2p1)) && (y >= (y1p1 < y2p1 ? y1p1 : y2p1))) bIsInterser = true;
                if ((x <= (x1p2 > x2p2 ? x1p2 : x2p2)) && (x >= (x1p2 < x2p2 ? x1p2 : x2p2)) && (y <= (y1p2 > y2p2 ? y1p2 : y2p2)) && (y >= (y1p2 < y2p2 ? y1p2 : y2p2))) bIsInterserLines = true;
                // The crossing is at the start of segment 1. The side computed now is compared
                // with the side carried from the previous call; a different side means the ring
                // passes through, which counts as an intersection.
                if (bIsInterser3) {
                    if (bIsInterser4) {
                        double dir = ((y2p2 - y1p1) * x2m1) - ((x2p2 - x1p1) * y2m1);
                        prev_v2_state = ((dir > 0) ? 1 : 2);
                        prev_v1_state = ((dir > 0) ? 2 : 1);
                        if ((s1 != 0) && (s2 != 0) && (prev_v1_state != s1) && (prev_v2_state != s2)) bOk = true;
                    }
                    else if (bIsInterserLines) {
                        prev_v1_state = ((((y2p1 - y1p2) * x2m2) - ((x2p1 - x1p2) * y2m2)) > 0 ? 1 : 2);
                        if (s1 != 0) { bool bNotEqual = (prev_v1_state != s1); if (bNotEqual) bOk = true; else bOk = false; }                    
                    }
                } else if (bIsInterser4 && bIsInterser) {
                    prev_v2_state = ((((y2p2 - y1p1) * x2m1) - ((x2p2 - x1p1) * y2m1)) > 0 ? 1 : 2);
                    if (s2 != 0) { bool bNotEqual = (prev_v2_state != s2); if (bNotEqual) bOk = true; else bOk = false; }                
                }
                // States are cleared so that only touches at segment ends, set below, are carried
                // into the next call.
                prev_v1_state = 0;
                prev_v2_state = 0;
                if (bIsInterser1) {
                    if (bIsInterser2) {
                        double dir = ((y1p2 - y1p1) * x2m1) - ((x1p2 - x1p1) * y2m1);
                        prev_v2_state = ((dir > 0) ? 1 : 2);
                        prev_v1_state = ((dir > 0) ? 2 : 1);
                    }
                    else if (bIsInterserLines) {
                        prev_v1_state = ((((y1p1 - y1p2) * x2m2) - ((x1p1 - x1p2) * y2m2)) > 0 ? 1 : 2);
                    }
                } else if (bIsInterser2 && bIsInterser) {
                    prev_v2_state = ((((y1p2 - y1p1) * x2m1) - ((x1p2 - x1p1) * y2m1)) > 0 ? 1 : 2);
                }
                // A proper crossing in the interior of both segments. Example: (0,0)-(2,2) is x =
                // y and (0,2)-(2,0) is x = 2 - y. Both are in x-on-y form, so y = (0 - 2) / (-1 -
                // 1) = 1 and x = 1, which is inside both boxes and not an endpoint, giving true.
                if (bIsInterserLines && bIsInterser && !bIsInterser1 && !bIsInterser2 && !bIsInterser3 && !bIsInterser4) bOk = true;           
            }
            *v1_state = prev_v1_state;
            *v2_state = prev_v2_state;
            return bOk;
        }
        private bool m_intersection(double x1p1, double y1p1, double x2p1, double y2p1, double x1p2, double y1p2, double x2p2, double y2p2, double* x, double* y) {
            return false;
        }

        /// <summary>
        /// True when any part of shape1 intersects any part of shape2, stopping at the first hit. A
        /// null shape gives false.
        /// </summary>
        private bool m_are_shapes_intersecting(gtShape shape1, gtShape shape2) {
            if (shape1 == null || shape2 == null) return false;
            bool intersect = false;
            int parts1 = shape1.GetPartCount();
            int parts2 = shape2.GetPartCount();
            for (int p1 = 0; p1 < parts1 && !intersect; p1++) {
                if (intersect) break;
                for (int p2 = 0; p2 < parts2 && !intersect; p2++) {                    
                    intersect = m_are_parts_intersecting(shape1, shape2, p1, p2);
                    if (intersect) break;
                }
            }
            return intersect;
        }

        /// <summary>
        /// Distance from the point (xn,yn) to the segment from (x1v,y1v) to (x2v,y2v). A
        /// zero-length segment gives the distance to its start.
        /// </summary>
        private double m_distance_node_to_vector(double xn, double yn, double x1v, double y1v, double x2v, double y2v) {
            double yv;
            double xv = x2v - x1v;
            yv = y2v - y1v;
            double l1 = (double) System.Math.Sqrt((double) ((y1v - yn) * (y1v - yn) + (x1v - xn) * (x1v - xn)));
            double l2 = (double) System.Math.Sqrt((double) ((y2v - yn) * (y2v - yn) + (x2v - xn) * (x2v - xn)));
            if (xv == 0 && yv == 0) return l1;
            double p;
            double b;
            // Writes the line along its dominant axis so that |p| <= 1. b is then the signed
            // offset of the point from the line in that form, and dividing by sqrt(p*p + 1) turns
            // it into the perpendicular distance.
            if ((xv < 0 ? -xv : xv) > (yv < 0 ? -yv : yv)) {
                p = yv / xv;
                b = y1v - p * x1v + (p * xn - yn);
            } else {
                p = xv / yv;
                b = x1v - p * y1v + (p * yn - xn);
            }             
            double dn = (b < 0 ? -b : b) / ((double) System.Math.Sqrt((double) ((p * p + 1))));
            double l2m1 = l1 * l1 - l2 * l2;
            if (l2m1 < 0) l2m1 = -l2m1;
            // When |l1^2 - l2^2| exceeds the squared segment length, the foot of the perpendicular
            // falls outside the segment, and the nearer endpoint is used instead. Example: segment
            // (0,0)-(4,0). The point (2,3) has l1^2 - l2^2 = 0 <= 16, giving 3. The point (6,3)
            // has 45 - 13 = 32 > 16, giving sqrt(13).
            double dl = ((l2m1 > xv * xv + yv * yv) ? ((l1 < l2) ? l1 : l2) : dn);
            return dl;
        }

        /// <summary>
        /// Signed area of the current part, positive when counter-clockwise, by the shoelace sum of
        /// y[i]*(x[i-1] - x[i+1]). The ring is assumed closed, so the node before node 0 is the
        /// second-to-last node. The cursor is left on the last node. Example:
        /// (0,0),(1,0),(1,1),(0,1),(0,0) gives terms 0, 0, 1, 1, so the area is 2 * 0.5 = 1.
        /// </summary>
        private double m_part_area() {            
            int num_of_nodes = GetNodeCount();
            SetNodeIndex(-1);
            // Steps back from the last node to the second-to-last, skipping the closing copy of
            // node 0.
            SetNodeIndex(GetNodeIndex() - 1);
            double before_x = GetX();
            double x;
            double y;
            SetNodeIndex(0);
            x = GetX();
            y = GetY();
            double Area = 0;
            // The loop covers n - 1 nodes, so the repeated closing node is not counted twice.
            for (int i = 0; i < num_of_nodes - 1; i++) {
                int index = i + 1;
                SetNodeIndex(index);
                double next_x = GetX();
                Area += (before_x - next_x) * y;
                y = GetY();
                before_x = x;
                x = next_x;
            }
            return Area * 0.5;
        }
        /// <summary>
        /// A part is closed when its last node has exactly the same X and Y as its first. The
        /// cursor is left on the last node, so callers restore it.
        /// </summary>
        private bool m_is_part_closed() {
            SetNodeIndex(0);
            double x = GetX();
            double y = GetY();
            SetNodeIndex(-1);
            if (GetX() == x && GetY() == y) return true;
            else return false;
        }   
    }
}
