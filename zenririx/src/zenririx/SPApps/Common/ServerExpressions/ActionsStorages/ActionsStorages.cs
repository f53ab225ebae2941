/*
 * Plain data shapes for action outputs. A schema entry describes one output by title, name, icon
 * and property names, and ActionsOutputs pairs a schema list with values keyed on two string
 * levels.
 */
using System;
using System.Collections.Generic;

namespace zenririx.SPApps.Common.ServerExpressions.ActionsStorages
{
    public class ActionOutputSchema
    {
        public ActionOutputSchema()
        {

        }

        public String Title { get; set; }

        public String Name { get; set; }

        public String Icon { get; set; }

        public List<String> Properties { get; set; }
    }

    public class ActionsOutputs
    {
        public ActionsOutputs()
        {

        }

        public List<ActionOutputSchema> Schema { get; set; }

        public Dictionary<String, Dictionary<String, Object>> Values { get; set; }
    }
}
