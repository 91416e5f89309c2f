/*
 * Holds a plot position, a sub-plot position and a trait template, all set once by the constructor
 * and readable but not settable from outside the class.
 */
using Velviza.Frs.Database.Data;

namespace Velviza.FRS.Database.Cache
{
   public class TraitQuery
	{
		#region Constructor

		public TraitQuery(PlotPosition  plotPosition, PlotPosition  subPlotPosition, MapTraitTemplateInfo trait)
		{
			PlotPosition = plotPosition;
			SubPlotPosition = subPlotPosition;
		    Trait = trait;
		}
		#endregion

        public PlotPosition PlotPosition { get; private set; }
        public PlotPosition SubPlotPosition { get; private set; }
        public MapTraitTemplateInfo Trait { get; private set; }
    }
}
