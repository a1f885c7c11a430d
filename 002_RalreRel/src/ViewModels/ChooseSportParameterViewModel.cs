/*
 * Holds the caller's list without copying, so later changes to that list appear in
 * SportParametersItems.
 */
using System.Collections.Generic;

using RalreRel.Models.SportParams;

namespace RalreRel.ViewModels
{
	public class ChooseSportParameterViewModel
	{
		public List<ISportParameter> SportParametersItems { get; private set; }

		public ChooseSportParameterViewModel(List<ISportParameter> parSportParameters)
		{
			this.SportParametersItems = parSportParameters;
		}
	}
}
