/*
 * Keeps a history of workflows with a cursor, much like browser history. Push discards everything
 * after the cursor before appending, and the cursor then points at the new last entry.
 */
using CylaLia.WebAPI.Model.UI.Workflows;
using System.Collections.Generic;

namespace NewWebAPIClients.Model
{
    public class WorkflowStack : IEnumerable<Workflow>
    {
        List<Workflow> Stack { get; set; }

        public int CurrentPosition { get; set; }
        public WorkflowStack()
        {
            Stack = new List<Workflow>();
            // Empty: no current workflow yet.
            CurrentPosition = -1;
        }

        public void Push(Workflow w)
        {
            // With 3 entries and the cursor at 0, entries 1 and 2 are removed, the new one is
            // added at index 1 and the cursor becomes 1.
            if (CurrentPosition < Stack.Count - 1)
            {
                Stack.RemoveRange(CurrentPosition + 1, Count - CurrentPosition-1);
            }

            Stack.Add(w);
            CurrentPosition = Count - 1;
        }

        public Workflow Pop()
        {


            // Pop removes the last entry, not the one at the cursor, and moves the cursor to the
            // new last index. On an empty stack the list indexer throws.
            Workflow result = Stack[Count - 1];
            Stack.RemoveAt(Count - 1);

            CurrentPosition = Count - 1;
            return result;
        }

        public Workflow Top
        {
            get
            {
                // Top is the last entry, which differs from Current once the cursor has been moved
                // back.
                return Stack[Count - 1];
            }
        }

        public Workflow Current
        {
            get
            {
                if (CurrentPosition < 0)
                    return null;
                return Stack[CurrentPosition];
            }

            
        }

        public IEnumerator<Workflow> GetEnumerator()
        {
            return Stack.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Stack.GetEnumerator();
        }

        public int Count
        {
            get
            {
                return Stack.Count;
            }
        }

        public Workflow this[int index]
        {
            get
            {
                return Stack[index];
            }
        }
    }
}
