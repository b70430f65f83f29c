/*
 * Abstract base for direction-driven animation builders. It registers an integer direction, a
 * reverse flag and a speed in the inherited property store, and exposes them as typed properties
 * that derived transitions read while building.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace GraphicsEngine
{
	public abstract class DirectionBuilder : GraphicsAnimationBuilder
	{
		protected const string DIRECTION_PROPERTY = "Direction";
		protected const string REVERSE_PROPERTY = "Reverse";
		protected const string SPEED_PROPERTY = "Speed";
		protected DirectionBuilder(GraphicsCompositionBase c) : base(c)
		{

			AddProperty(DIRECTION_PROPERTY, System.TypeCode.Int32, 0);
			AddProperty(REVERSE_PROPERTY, System.TypeCode.Boolean, false);
			AddProperty(SPEED_PROPERTY, 0.5f, 0f, 1f);
		}

		public GraphicsDirection Direction
		{
			get
			{
				// The stored integer is cast directly to GraphicsDirection, so a builder left at
				// the registered default of 0 yields whichever member has value 0.
				return (GraphicsDirection)(this.GetPropertyInteger(DIRECTION_PROPERTY));
			}
			set
			{
				SetPropertyInteger(DIRECTION_PROPERTY, (int)value);
			}
		}

		public float Speed
		{
			get
			{
				return this.GetPropertySingle(SPEED_PROPERTY);
			}
			set
			{
				this.SetPropertySingle(SPEED_PROPERTY, value);
			}
		}

		public bool Reverse
		{
			get
			{
				return this.GetPropertyBoolean(REVERSE_PROPERTY);
			}
			set
			{
				SetPropertyBoolean(REVERSE_PROPERTY, value);
			}
		}
	}
}
