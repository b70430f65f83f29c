/*
 * Gathers the data of objects inside the composition's layers and runs a data update as a state
 * machine that the composition executes as a task. BeginUpdate takes a snapshot of those sources
 * and begins an update on each. EndUpdate only queues this object as a task. ProcessTasks moves
 * through the states, re-queues itself and returns whenever it must wait on a source or a
 * timeline, and otherwise loops straight to the next state.
 */
namespace GraphicsEngine;

using System.Collections.Generic;

public class GraphicsDataComposition : IGraphicsData, IGraphicsTask
{
    private class PendingUpdate
    {
        public PendingUpdateState State;
        public IGraphicsData[] Data;
        public string[] Fields;
        public GraphicsTimeline InTimeline;
        public GraphicsTimeline OutTimeline;

        public PendingUpdate()
        {
            Fields = new string[0];
        }
    }

    /// <summary>
    /// Only the names matter to the switch; any other value falls to the default case and becomes
    /// Completed.
    /// </summary>
    private enum PendingUpdateState
    {
        Begin, 
        InTransition,
        InTransitionWait = 5,
        OutTransition = 10,
        OutTransitionWait = 15,
        Completed = 20
    }

    private GraphicsComposition m_Composition;
    private GraphicsDataComposition.PendingUpdate m_PendingUpdate;
    
    /// <summary>
    /// Constant values: an empty name, never waiting, and never reporting changes.
    /// </summary>
    public string Name => "";

    public bool Waiting => false;

    public bool HasChanges => false;

    public GraphicsDataComposition(GraphicsComposition c)
    {
        m_Composition = c;
    }

    /// <summary>
    /// Top-level objects that are not layers are skipped, and every object inside a layer adds its
    /// non-null GetData result. The list is reversed, so sources from later objects come first.
    /// </summary>
    private IGraphicsData[] GetAllData()
    {
        List<IGraphicsData> allData = new List<IGraphicsData>();
        GraphicsObject[] objects = m_Composition.Objects;
        foreach (GraphicsObject graphicsObject in objects)
        {
            bool isLayer = graphicsObject is LayerObject;
            if (isLayer)
            {
                GraphicsObject[] layerObjects = ((LayerObject)graphicsObject).Composition.Objects;
                for (int j = 0; j < layerObjects.Length; j = checked(j + 1))
                {
                    IGraphicsData data = layerObjects[j].GetData();
                    bool hasData = data != null;
                    if (hasData)
                    {
                        allData.Add(data);
                    }
                }
            }
        }
        allData.Reverse();
        return allData.ToArray();
    }

    public void BeginUpdate()
    {
        // A second BeginUpdate while an update is pending does nothing, so nested calls share the
        // snapshot taken by the first.
        bool noPendingUpdate = m_PendingUpdate == null;
        if (noPendingUpdate)
        {
            GraphicsDataComposition.PendingUpdate pendingUpdate = new GraphicsDataComposition.PendingUpdate();
            pendingUpdate.Data = GetAllData();
            IGraphicsData[] data = pendingUpdate.Data;
            for (int i = 0; i < data.Length; i = checked(i + 1))
            {
                data[i].BeginUpdate();
            }
            m_PendingUpdate = pendingUpdate;
        }
    }

    void IGraphicsData.BeginUpdate()
    {
        BeginUpdate();
    }

    public void EndUpdate()
    {
        // The sources' EndUpdate calls happen later, inside ProcessTasks; with nothing pending,
        // the queued task just returns.
        m_Composition.AddTask(this);
    }

    void IGraphicsData.EndUpdate()
    {
        EndUpdate();
    }

    public void ProcessTasks()
    {
        bool noPendingUpdate = m_PendingUpdate == null;
        if (noPendingUpdate) { return; }

        GraphicsDataComposition.PendingUpdate pendingUpdate = m_PendingUpdate;
        while (true)
        {
            switch (pendingUpdate.State)
            {
                // A waiting source stops the scan and reschedules the task. The field list is
                // rebuilt on every pass, and with no changes the update goes straight to
                // Completed.
                case PendingUpdateState.Begin:
                    {
                        bool isWaiting = false;
                        bool hasChanges = false;
                        List<string> fields = new List<string>();
                        IGraphicsData[] data = pendingUpdate.Data;
                        foreach (IGraphicsData graphicsData in data)
                        {
                            if (graphicsData.Waiting)
                            {
                                isWaiting = true;
                                break;
                            }
                            if (graphicsData.HasChanges)
                            {
                                hasChanges = true;
                                fields.AddRange(graphicsData.GetNames());
                            }
                        }
                        pendingUpdate.Fields = fields.ToArray();
                        if (isWaiting)
                        {
                            m_Composition.AddTask(this);
                            return;
                        }
                        pendingUpdate.State = (hasChanges) ? PendingUpdateState.InTransition : PendingUpdateState.Completed;
                        break;
                    }
                case PendingUpdateState.InTransition:
                    {
                        // With the clock stopped, no storyboards start and the update goes
                        // directly to OutTransition.
                        bool running = m_Composition.GetClock().Running;
                        if (!running)
                        {
                            pendingUpdate.State = PendingUpdateState.OutTransition;
                            break;
                        }
                        // A timeline already running is waited on only if it is a DataChangeIn
                        // one; in this branch no DataChangeOut storyboard is started.
                        bool timelineRunning = m_Composition.TimelineState == GraphicsTimelineState.Running;
                        if (timelineRunning)
                        {
                            bool isDataChangeIn = m_Composition.TimelineType == GraphicsEventType.DataChangeIn;
                            if (isDataChangeIn) { pendingUpdate.InTimeline = m_Composition.Timeline; }
                            pendingUpdate.State = (isDataChangeIn) ? PendingUpdateState.InTransitionWait : PendingUpdateState.OutTransition;
                            break;
                        }
                        if (m_Composition.HasAnimations(GraphicsEventType.DataChangeIn, pendingUpdate.Fields))
                        {
                            pendingUpdate.InTimeline = m_Composition.BeginStoryboard(GraphicsEventType.DataChangeIn, pendingUpdate.Fields);
                            pendingUpdate.State = PendingUpdateState.InTransitionWait;
                        }
                        else
                        {
                            pendingUpdate.State = PendingUpdateState.OutTransition;
                        }
                        // The out storyboard starts together with the in storyboard, before the
                        // sources are ended in OutTransition.
                        if (m_Composition.HasAnimations(GraphicsEventType.DataChangeOut, pendingUpdate.Fields))
                        {
                            pendingUpdate.OutTimeline = m_Composition.BeginStoryboard(GraphicsEventType.DataChangeOut, pendingUpdate.Fields);
                        }
                        break;
                    }
                case PendingUpdateState.InTransitionWait:
                    {
                        bool stoppedOrHolding = pendingUpdate.InTimeline.StoppedOrHolding;
                        if (!stoppedOrHolding)
                        {
                            m_Composition.AddTask(this);
                            return;
                        }
                        pendingUpdate.State = PendingUpdateState.OutTransition;
                        break;
                    }
                case PendingUpdateState.OutTransition:
                    {
                        // On the path through OutTransition, each source gets EndUpdate here and
                        // once more in Completed.
                        IGraphicsData[] data = pendingUpdate.Data;
                        for (int i = 0; i < data.Length; i = checked(i + 1))
                        {
                            data[i].EndUpdate();
                        }
                        bool hasOutTimeline = pendingUpdate.OutTimeline != null;
                        pendingUpdate.State = (hasOutTimeline) ? PendingUpdateState.OutTransitionWait : PendingUpdateState.Completed;
                        break;
                    }
                case PendingUpdateState.OutTransitionWait:
                    {
                        bool stoppedOrHolding = pendingUpdate.OutTimeline.StoppedOrHolding;
                        if (!stoppedOrHolding)
                        {
                            m_Composition.AddTask(this);
                            return;
                        }
                        pendingUpdate.State = PendingUpdateState.Completed;
                        break;
                    }
                case PendingUpdateState.Completed:
                    {
                        IGraphicsData[] data = pendingUpdate.Data;
                        for (int k = 0; k < data.Length; k = checked(k + 1))
                        {
                            data[k].EndUpdate();
                        }
                        // Clearing the pending update lets the next BeginUpdate take a fresh
                        // snapshot.
                        m_PendingUpdate = null;
                        return;
                    }
                default:
                    pendingUpdate.State = PendingUpdateState.Completed;
                    break;
            }
        }
    }

    void IGraphicsTask.Process()
    {
        ProcessTasks();
    }

    public IGraphicsDataItem GetItem(string name)
    {
        IGraphicsData[] allData = GetAllData();
        foreach (IGraphicsData graphicsData in allData)
        {
            string[] names = graphicsData.GetNames();
            foreach (string itemName in names)
            {
                // Case-sensitive. Because of the reversed order, when two sources share a name the
                // later object's item is returned; no match returns null.
                bool matches = Microsoft.VisualBasic.CompilerServices.Operators.CompareString(itemName, name, false) == 0;
                if (matches)
                {
                    return graphicsData.GetItem(itemName);
                }
            }
        }
        return null;
    }

    public string[] GetNames()
    {
        List<string> list = new List<string>();
        IGraphicsData[] allData = GetAllData();
        foreach (IGraphicsData graphicsData in allData)
        {
            list.AddRange(graphicsData.GetNames());
        }
        return list.ToArray();
    }

    IGraphicsDataItem IGraphicsData.GetItem(string name)
    {
        return GetItem(name);
    }

    string[] IGraphicsData.GetNames()
    {
        return GetNames();
    }
}
