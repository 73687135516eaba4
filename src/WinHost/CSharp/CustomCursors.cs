/*
 * Maps integer cursor ids to WPF Cursor objects and caches each result in one shared dictionary.
 * GetCursor fills the dictionary with stock system cursors on its first call, then serves cached
 * entries. Any other id goes to LoadCursor, which builds a cursor from an embedded .cur resource
 * named after the enum member and caches it, or falls back to the arrow.
 */
namespace WinHost.CSharp
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Windows.Input;

	public static class CustomCursors
	{
		/// <summary>
		/// Member order fixes the integer ids that callers pass to GetCursor, starting at
		/// ArrowCursor = 0, so inserting or reordering members shifts every later id.
		/// </summary>
		enum ElroriaCursors
		{
			ArrowCursor = 0,
			GraphArrowCursor,
			IBeamCursor,
			FingerCursor,
			BorderCursor,
			ThickPlusCursor,
			VertSizeCursor,
			HorizSizeCursor,
			NWSECornerSizeCursor,
			NESWCornerSizeCursor,
			SplitterVSizeCursor,
			SplitterHSizeCursor,
			SplitterLeftCursor,
			SplitterRightCursor,
			SplitterUpCursor,
			SplitterDownCursor,
			ListCheckCursor,
			RangeCheckCursor,
			QuestionCursor,
			SelectionCursor,
			AnnotateCursor,
			ScrollDragCursor,
			BrushCursor,
			DarkBrushCursor,
			MagnifierCursor,
			CrosshairCursor,
			HandCursor,
			LassoCursor,
			DrawingLineCursor,
			DrawingTextCursor,
			DrawingPolygonCursor,
			DrawingPolygonCursorExtend,
			DrawingSimpleShapeCursor,
			CrosshairControlPointCursor,
			LeftHandCursor,
			DownHandCursor,
			RightHandCursor,
			NofingerCursor,
			ArrowLoopCursor,
			DisappearingItemCursor,
			WinDebugCursor,
			LaserPointerCursor,
			RulerCursor,
			LastPortableCursor
		}

		/// <summary>
		/// Null until the first GetCursor call; after that it grows as LoadCursor adds entries.
		/// </summary>
		static Dictionary<ElroriaCursors, Cursor> cursorLookup;

		public static Cursor GetCursor( int cursorId )
		{
			if( cursorLookup == null )
			{
				Init();
			}
			// The cast does not check the range. An id with no member reaches LoadCursor, whose
			// ToString gives the digits, so it looks for a resource such as
			// WinHost.CSharp.Cursors.99.cur.
			ElroriaCursors elroriaCursor = (ElroriaCursors)cursorId;

			if( cursorLookup.ContainsKey( elroriaCursor ) )
			{
				return cursorLookup[elroriaCursor];
			}

			return LoadCursor( elroriaCursor );
		}

		static void Init()
		{
			cursorLookup = new Dictionary<ElroriaCursors, Cursor>
						   {
							   {ElroriaCursors.ArrowCursor, Cursors.Arrow},
							   {ElroriaCursors.DisappearingItemCursor, Cursors.Arrow},
							   {ElroriaCursors.VertSizeCursor, Cursors.SizeNS},
							   {ElroriaCursors.HorizSizeCursor, Cursors.SizeWE},
							   {ElroriaCursors.BorderCursor, Cursors.SizeAll},
							   {ElroriaCursors.IBeamCursor, Cursors.IBeam},
							   {ElroriaCursors.NWSECornerSizeCursor, Cursors.SizeNWSE},
							   {ElroriaCursors.NESWCornerSizeCursor, Cursors.SizeNESW},
							   {ElroriaCursors.FingerCursor, Cursors.Hand},
							   {ElroriaCursors.CrosshairCursor, Cursors.Cross},
							   {ElroriaCursors.CrosshairControlPointCursor, Cursors.Cross},
							   {ElroriaCursors.RulerCursor, Cursors.Cross}
						   };
		}

		static Cursor LoadCursor( ElroriaCursors elroriaCursors )
		{
			string s = elroriaCursors.ToString();
			// Cuts at the first "Cursor" match, so SplitterLeftCursor becomes SplitterLeft, and
			// DrawingPolygonCursorExtend becomes DrawingPolygon and shares its .cur file. A match
			// at index 0, or no match, keeps the whole name.
			int n = s.IndexOf( "Cursor", StringComparison.OrdinalIgnoreCase );
			if( n > 0 )
			{
				s = s.Substring( 0, n );
			}
			string resourceName = "WinHost.CSharp.Cursors." + s + ".cur";

			using( Stream curStream = typeof( CustomCursors ).Assembly.GetManifestResourceStream( resourceName ) )
			{
				if( curStream != null )
				{
					try
					{
						Cursor cursor = new Cursor( curStream );
						if( cursor != null )
						{
							cursorLookup[elroriaCursors] = cursor;
							return cursor;
						}
					}
					catch( IOException )
					{
						// A read failure returns the arrow without caching it, so the next request
						// for this id tries the load again. A missing resource, by contrast, is
						// cached as the arrow below.
						return Cursors.Arrow;
					}
					catch( UnauthorizedAccessException )
					{
						return Cursors.Arrow;
					}
				}
			}
			cursorLookup[elroriaCursors] = Cursors.Arrow;
			return Cursors.Arrow;
		}
	}
}
