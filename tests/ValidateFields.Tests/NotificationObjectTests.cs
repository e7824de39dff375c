/*
 * Checks that RaisePropertyChanged reports the property name when the lambda reads a member. A
 * lambda that computes a value raises nothing.
 */
using System.Collections.Generic;
using Portable;
using Xunit;

namespace ValidateFields.Tests
{
    public class NotificationObjectTests
    {
        private class Person : NotificationObject
        {
            public string Name { get; set; }
            public void RaiseName() { RaisePropertyChanged(() => Name); }
            public void RaiseGreeting() { RaisePropertyChanged(() => "Hello " + Name); }
        }

        [Fact]
        public void RaisesTheNameOfTheAccessedMemberAndNothingForOtherLambdas()
        {
            var person = new Person();
            var raised = new List<string>();
            person.PropertyChanged += (sender, e) => raised.Add(e.PropertyName);

            person.RaiseName();
            person.RaiseGreeting();

            // Only one name arrives, because the greeting lambda is a string concatenation, not a
            // member access.
            Assert.Equal(new[] { "Name" }, raised);
        }
    }
}
