using System;
using CalroTec.Utils;
using Xunit;

namespace Enterprise.Tests.Engines
{
	public class DueDateEngineTests
	{
		[Fact]
		public void DueDateIsPushedPastWeekendsAndHolidays()
		{
			var weekend = new[] { DayOfWeek.Saturday, DayOfWeek.Sunday };
			var friday = new DateTime(2024, 3, 1, 9, 0, 0);
			var monday = new DateTime(2024, 3, 4, 9, 0, 0);

			// Saturday and Sunday lie in the span, so Monday moves two working days on.
			Assert.Equal(new DateTime(2024, 3, 6, 9, 0, 0),
				DueDateEngine.CalculateDateWithHolidaysDelay(friday, monday, new DateTime[0], weekend));
			// A holiday on the Tuesday is skipped over as well.
			Assert.Equal(new DateTime(2024, 3, 7, 9, 0, 0),
				DueDateEngine.CalculateDateWithHolidaysDelay(friday, monday, new[] { new DateTime(2024, 3, 5) }, weekend));
		}
	}
}
