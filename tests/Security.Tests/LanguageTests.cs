/*
 * Checks that switching to Spanish raises a change for ReflashStatusString and changes its text.
 */
using System.Collections.Generic;
using Xunit;

namespace Security.Tests
{
	public class LanguageTests : ReflashTestBase
	{
		[Fact]
		public void SpanishReplacesEnglish()
		{
			List<string> changed = new List<string>();
			viewModel.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
			// In the stub table, id 10 picks Spanish.
			viewModel.SetLanguage(10);
			Assert.Contains("ReflashStatusString", changed);
			Assert.Equal("Estado de la reprogramación", viewModel.ReflashStatusString);
		}
	}
}
