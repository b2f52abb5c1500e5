/*
 * Holds one slider's position in time, its drawing color and an integer tag.
 */
using System;
using System.Drawing;

namespace weldeMex.KS
{
	/// <summary>
	/// Симаф
	/// </summary>
	public class Slider
	{
		public DateTime time;
		public Color color;
		public int tag;
	}
}
