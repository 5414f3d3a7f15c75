/*
 * Checks that the special-buttons processor runs the command registered under a button's name and
 * nothing else, and that it skips a command whose can-execute check returns false or that has been
 * unregistered.
 */
using BraleLin.Models;
using Catel.MVVM;
using Xunit;

namespace BraleLin.Tests
{
    public class SpecialButtonsTests
    {
        [Fact]
        public void SpecialButton_RunsTheCommandRegisteredUnderItsName()
        {
            var processor = new SpecialButtonsProcessor();
            int takes = 0, aborts = 0;
            processor.RegisterCommand(SpecialButtonsHelper.s_take, new Command(() => takes++));
            processor.RegisterCommand(SpecialButtonsHelper.s_abortAll, new Command(() => aborts++));

            processor.ProcessSpecialButton(SpecialButtonsHelper.s_take);

            // Comparing both counters as one tuple shows that the take command ran exactly once
            // and the abort-all command never ran.
            Assert.Equal((1, 0), (takes, aborts));
        }

        [Fact]
        public void SpecialButton_DoesNotRunACommandThatCannotExecuteOrIsUnregistered()
        {
            var processor = new SpecialButtonsProcessor();
            bool canStop = false;
            int stops = 0;
            processor.RegisterCommand(SpecialButtonsHelper.s_stopAll, new Command(() => stops++, () => canStop));

            // This first press comes while canStop is still false, so the command must be skipped.
            processor.ProcessSpecialButton(SpecialButtonsHelper.s_stopAll);
            canStop = true;
            // canStop is now true, but clearing the registrations means the second press finds no
            // command, so stops stays 0.
            processor.UnregisterAllCommands();
            processor.ProcessSpecialButton(SpecialButtonsHelper.s_stopAll);

            Assert.Equal(0, stops);
        }
    }
}
