using CylaLia.WebAPI.Client.Actions;
using CylaLia.WebAPI.Model.BusinessItem;
using CylaLia.WebAPI.Model.UI.AppDescription;
using Xunit;

namespace CylaLia.Tests
{
    public class ConditionTests
    {
        static ActionDescription When(Condition condition)
        {
            return new ActionDescription() { Type = "local", Return = "workflow.next", Condition = condition };
        }

        [Fact]
        public void AConditionDecidesOnTheBusinessItemsValues()
        {
            var item = new BusinessItem();
            item.Header["ItemCode"] = "A100";
            item.Header["WhsCode"] = "01";
            item.Header["BinCode"] = "";

            // No condition: the action runs.
            Assert.True(ConditionAction.ToDoLoad(item, When(null)));
            // CompareValue: the fields must hold the values, by position and ignoring case.
            Assert.True(ConditionAction.ToDoLoad(item, When(new Condition() { CompareValue = true, Field = "ItemCode,WhsCode", Value = "a100,01" })));
            Assert.False(ConditionAction.ToDoLoad(item, When(new Condition() { CompareValue = true, Field = "ItemCode,WhsCode", Value = "A100,02" })));
            // Empty: "true" asks for a filled field, "false" for an empty one, all of them.
            Assert.True(ConditionAction.ToDoLoad(item, When(new Condition() { Empty = true, Field = "ItemCode,BinCode", Value = "true,false" })));
            Assert.False(ConditionAction.ToDoLoad(item, When(new Condition() { Empty = true, Field = "ItemCode,BinCode", Value = "true,true" })));
        }
    }
}
