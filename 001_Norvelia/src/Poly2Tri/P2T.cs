namespace Poly2Tri 
{
	public static class P2T
	{
		/// <summary>
		/// The algorithm to use for triangulation
		/// </summary>
		private static TriangulationAlgorithm _defaultAlgorithm = TriangulationAlgorithm.DTSweep;

		/// <summary>
		/// Triangulate the polygon with holes and Steiner points.
		/// Do this AFTER you've added the constraining edges.
		/// </summary>
		/// <param name="ps">PolygonSet</param>
		public static void Triangulate( PolygonSet ps )
		{
			// Each polygon gets its own context and is triangulated separately.
			foreach( Polygon p in ps.Polygons )
			{
				Triangulate( p );
			}
		}

		/// <summary>
		/// Triangulate simple polygon with holes and Steiner points.
		/// Do this AFTER you've added the constraining edges.
		/// </summary>
		/// <param name="p">Polygon to triangulate</param>
		public static void Triangulate( Polygon p )
		{
			Triangulate( _defaultAlgorithm, p );
		}

		/// <summary>		
		/// Do this AFTER you've added the constraints.
		/// </summary>
		/// <param name="cps">ConstrainedPointSet to triangulate</param>
		public static void Triangulate( ConstrainedPointSet cps )
		{
			Triangulate( _defaultAlgorithm, cps );
		}

		/// <summary>
		/// Triangulate a point set using the default algorithm.
		/// </summary>
		/// <param name="ps">PointSet with points to triangulate</param>
		public static void Triangulate( PointSet ps )
		{
			Triangulate( _defaultAlgorithm, ps );
		}

		/// <summary>
		/// Create a triangulation context using the specified algorithm.
		/// </summary>
		/// <param name="algorithm">Algorithm to use</param>
		/// <returns>Triangluation context to be used by each triangulation step.</returns>
		public static TriangulationContext CreateContext( TriangulationAlgorithm algorithm )
		{
			// Every algorithm value gets a DTSweepContext, since DTSweep is the only case.
			switch ( algorithm )
			{
				default:
					return new DTSweepContext();
			}
		}

		/// <summary>
		/// Triangulate a given context using the specified algorithm.
		/// This two-step process was orignally designed to allow inpsection and
		/// modification of the triangulation context before proceding to the
		/// triangulation step.
		/// </summary>
		/// <param name="algorithm">Algorithm to use</param>
		/// <param name="t">ITriangulatable to be triangulated</param>
		public static void Triangulate( TriangulationAlgorithm algorithm, ITriangulatable t )
		{
			TriangulationContext tcx = CreateContext( algorithm );
			// The context must be prepared with the triangulatable before the sweep runs on it.
			tcx.PrepareTriangulation( t );
			Triangulate( tcx );
		}

		/// <summary>
		/// Triangulate a prepared triangulation context.
		/// The two-step process designed allows inpsection and
		/// modification of the triangulation context before proceding to the
		/// triangulation step.
		/// </summary>
		/// <param name="tcx">TriangulationContext to use that contains the ITriangulatable</param>
		public static void Triangulate( TriangulationContext tcx )
		{
			switch ( tcx.Algorithm )
			{
				default:
					// Whatever the algorithm, the context is cast to DTSweepContext, so a context
					// of any other type throws InvalidCastException here.
					DTSweep.Triangulate( (DTSweepContext)tcx );
					break;
			}
		}

		public static void Warmup()
		{
		}
	}
}
