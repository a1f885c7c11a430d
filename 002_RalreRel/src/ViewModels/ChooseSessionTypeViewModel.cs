/*
 * Builds one selectable entry per SessionType value, each pairing the value with its translated
 * label, once at construction.
 */
using System;
using System.Collections.Generic;

using RalreRel.Models;

namespace RalreRel.ViewModels
{
	public class ChooseSessionTypeViewModel
	{
		public class ChooseSessionTypeModelItem
		{
			public SessionType Value { get; private set; }
			public string Translation { get; private set; }

			public ChooseSessionTypeModelItem(SessionType parValue)
			{
				this.Value = parValue;
				// Translation is computed once here and is not refreshed afterwards.
				this.Translation = SessionTypeHelper.GetTranslation(this.Value);
			}
		}

		public List<ChooseSessionTypeModelItem> SessionTypeItems { get; private set; }

		public ChooseSessionTypeViewModel()
		{
			// Every enum member becomes an entry, ordered by its underlying numeric value.
			Array EnumValues = Enum.GetValues(typeof(SessionType));
			this.SessionTypeItems = new List<ChooseSessionTypeModelItem>(EnumValues.Length);

			foreach (SessionType sessionType in EnumValues)
			{
				this.SessionTypeItems.Add(new ChooseSessionTypeModelItem(sessionType));
			}
		}
	}
}
