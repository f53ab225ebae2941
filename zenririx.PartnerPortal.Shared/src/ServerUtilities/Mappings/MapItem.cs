/*
 * Pairs a list of new models with a list of existing models and labels each pair Added, Modified
 * or Removed. Mapper walks the new models in order and binds each to the first still-unbound
 * existing model the caller's callback accepts. It then places every unbound existing model into
 * the result next to its neighbour from the existing list. MapItem carries one pair and its label.
 */
using System.Collections.Generic;
using System.Linq;

namespace zenririx.PartnerPortal.Shared.ServerUtilities.Mappings
{
	public class MapItem<TNewModel, TExistingObject> 
        where TNewModel : class
        where TExistingObject : class
    {
        public TNewModel Model { get; set; }

        public TExistingObject BaseModel { get; set; }

        public MapItemChangeType ChangeType { get; set; }

	}
    
    public class MapItem<TModel> : MapItem<TModel, TModel> where TModel : class
    {
        /// <summary>
        /// Removed items have a null Model, so their existing BaseModel is returned instead.
        /// </summary>
        public TModel CurrentModel => this.ChangeType == MapItemChangeType.Removed ? this.BaseModel : this.Model;
    }

    public class Mapper<TNewModel, TExistingObject> 
        where TNewModel : class
        where TExistingObject : class
    {
        /// <summary>
        /// IsMapped ensures that each existing model is bound to at most one new model.
        /// </summary>
        private class ExistingObjectData
        {
            public TExistingObject Model { get; set; }
            
            public bool IsMapped { get; set; }
        }

        public delegate bool IsRelatedCallback(TNewModel model, TExistingObject existingModel);

        private IList<TNewModel> _newModels;
        private IList<TExistingObject> _existingModels;

        public Mapper(IList<TNewModel> newModels, IList<TExistingObject> existingModels)
        {
            this._newModels = newModels;
            // A null new list is treated as empty, so every existing model then comes out as
            // Removed.
            if (this._newModels == null)
            {
                this._newModels = new List<TNewModel>();
            }

            this._existingModels = existingModels;
        }

        public List<MapItem<TNewModel, TExistingObject>> Items { get; set; }

        public virtual void Map(IsRelatedCallback callback)
        {
            this.Items = new List<MapItem<TNewModel, TExistingObject>>();

            List<ExistingObjectData> existingModelsData = new List<ExistingObjectData>();
            if (this._existingModels != null)
            {
                existingModelsData.AddRange(this._existingModels.Select(model => new ExistingObjectData() { Model = model, IsMapped = false }));
            }
            
            foreach (var model in _newModels)
            {
                // The callback runs against unbound existing models in list order until one
                // matches. For example, with existing [A, A2] both accepted, the first new model
                // gets A and the next gets A2.
                var existingModelData = existingModelsData.FirstOrDefault( obj => obj.IsMapped == false && callback(model, obj.Model));

                TExistingObject existingModel = null;
                if (existingModelData != null)
                {
                    existingModel = existingModelData.Model;
                    existingModelData.IsMapped = true;
                }

                Items.Add(new MapItem<TNewModel, TExistingObject>
                {
                    BaseModel = existingModel,
                    Model = model,
                    ChangeType = existingModelData == null ? MapItemChangeType.Added : MapItemChangeType.Modified
                });
            }

            // prev follows every existing model, matched or not. A run of removed models therefore
            // stays in its original order, each one placed after the one before it.
            TExistingObject prev = null;
            foreach(var existingModelData in existingModelsData)
            {
                if (existingModelData.IsMapped == false)
                {
                    var removedModelItem = new MapItem<TNewModel, TExistingObject>
                    {
                        BaseModel = existingModelData.Model,
                        Model = null,
                        ChangeType = MapItemChangeType.Removed
                    };


                    // The first existing model has no predecessor, so if it is unbound it goes to
                    // the front.
                    if(prev == null)
                    {
                        this.Items.Insert(0, removedModelItem);
                    }
                    else
                    {
                        // Items are found by reference equality on BaseModel. For example, with
                        // existing [A, B, C] and new [a, c] matched to A and C, B is placed after
                        // the A item, giving [a/A, B removed, c/C].
                        var previousItem = Items.FirstOrDefault(item => item.BaseModel == prev);

                        // When the predecessor is not found among the items, the removed item goes
                        // to the front.
                        var insertIndex = previousItem == null ? 0 : this.Items.IndexOf(previousItem) + 1;
                        this.Items.Insert(insertIndex, removedModelItem);
                    }
                }

                prev = existingModelData.Model;
            }
        }
    }
}
