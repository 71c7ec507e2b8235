/*
 * Pairs an image transform kind with an integer value in a serializable value type.
 */
using System;

using log4net;
using Library.Helper;
using static System.Windows.Forms.AxHost;
using System.Drawing.Drawing2D;
using System.Security.Policy;
using static BRALADEX.Device.GrblCommEx;
using Library.Extension;
using System.IO.Ports;

namespace BRALADEX
{
	[Serializable]
	public struct ImageTransform
	{
		public ImageTransformType Type;
		/// <summary>
		/// What Value means depends on Type; nothing here limits its range.
		/// </summary>
		public int Value;

		public ImageTransform(ImageTransformType type, int value)
		{
			this.Type = type;
			this.Value = value;
		}
  }
}
namespace BRALADEX
{
    public enum ImageTransformType { Gray, Binary, Dither, Edge }
}
