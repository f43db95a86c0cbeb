/*
 * Checks that MseElutionLimitsSelectionViewModel validates the end against the start. An end of 10
 * with a start of 20 is an error shown on the end field, and moving the start to 2 clears it
 * without touching the end.
 */
using Xunit;

namespace SyreVik.Tests
{
    public class MseElutionLimitsSelectionViewModelTests
    {
        [Fact]
        public void ChangingTheStart_ChecksTheEndAgain()
        {
            var viewModel = new MseElutionLimitsSelectionViewModel { ElutionStartEnabled = true, ElutionEndEnabled = true };

            viewModel.ElutionEnd.Text = "10";
            viewModel.ElutionStart.Text = "20";

            Assert.False(viewModel.IsValid);
            Assert.NotNull(viewModel.ElutionEndError);

            viewModel.ElutionStart.Text = "2";

            Assert.True(viewModel.IsValid);
            Assert.Null(viewModel.ElutionEndError);
            var limits = viewModel.GetValues();
            Assert.Equal(new double?[] { 2, 10 }, new[] { limits.ElutionStart, limits.ElutionEnd });
        }
    }
}
