/*
 * Checks whether saving one configuration would create a cycle of changes with the other
 * configurations. Each AffectedModel says which list fields a configuration reads and which it
 * writes. Verify walks backwards, level by level, from the current model through the models whose
 * writes overlap a parent's reads, and reports a loop as soon as any of them reads what the
 * current model writes. The constructor only stores the two inputs, which every later call reads.
 */
using System.Collections.Generic;
using System.Linq;
using zenririx.Common.ServiceData.BA;

namespace zenririx.SPNotifications.API.LoopVerification
{
    internal partial class LoopVerificationManager
    {
        private readonly AffectedModel currentAffectedModel;
        private readonly List<AffectedModel> otherAffectedModels;

        public LoopVerificationManager(AffectedModel currentAffectedModel, List<AffectedModel> otherAffectedModels)
        {
            this.currentAffectedModel = currentAffectedModel;
            this.otherAffectedModels = otherAffectedModels;
        }

        public LoopVerificationModel Verify()
        {
            LoopVerificationModel loopVerification = new LoopVerificationModel();

            if (currentAffectedModel.VerifySelf)
            {
                loopVerification = this.VerifySelfLoop(currentAffectedModel);
            }

            List<AffectedModel> parentsForCurrentLevel = new List<AffectedModel>() { currentAffectedModel };
            List<AffectedModel> loopModels = new List<AffectedModel>();
            // At most one level per other model is explored, which bounds the walk even when other
            // models feed each other in a cycle that does not involve the current one.
            for(int i=0; i<otherAffectedModels.Count;i++)
            {
                if(loopVerification.HasLoop)
                {
                    break;
                }

                List<AffectedModel> parentsForNextLevel = new List<AffectedModel>();
                for(int j=0;j < parentsForCurrentLevel.Count; j++)
                {
                    if (parentsForCurrentLevel[j].VerifySelf)
                    {
                        loopVerification = this.VerifySelfLoop(parentsForCurrentLevel[j]);
                    }

                    if(loopVerification.HasLoop)
                    {
                        break;
                    }

                    List<AffectedModel> relatedModels = this.GetRelatedModels(parentsForCurrentLevel[j]);

                    if(relatedModels.Count > 0)
                    {
                        parentsForNextLevel.AddRange(relatedModels);
                        // loopModels accumulates every related model from all levels, so
                        // ModelsInLoop lists the current model plus all models found so far, not
                        // only those on the cycle.
                        loopModels.AddRange(relatedModels);
                        if (this.IsLoopExists(relatedModels))
                        {
                            loopVerification.HasLoop = true;
                            List<AffectedModel> modelsWithLoop = new List<AffectedModel>() { currentAffectedModel };
                            modelsWithLoop.AddRange(loopModels);
                            loopVerification.ModelsInLoop = modelsWithLoop;

                            break;
                        }
                    }
                }

                // Duplicates are dropped, using AffectedModel's equality, before the next level is
                // searched.
                parentsForCurrentLevel = parentsForNextLevel.Distinct().ToList();
            }
            return loopVerification;
        }

        private List<AffectedModel> GetRelatedModels(AffectedModel parentAffectedModel)
        {
            return otherAffectedModels.Where(x => HasRelation(parentAffectedModel.AffectedSourceList, x.AffectedTargetList)).ToList();
        }

        private bool IsLoopExists(List<AffectedModel> childAffectedModels)
        {
            return childAffectedModels.Any(x => HasRelation(x.AffectedSourceList, currentAffectedModel.AffectedTargetList));
        }

        /// <summary>
        /// Two sides relate when a target shares the source's ListUrl and at least one field name,
        /// e.g. a Tasks source with ["ID"] and a Tasks target with ["Status","ID"] relate; an empty
        /// field list never relates.
        /// </summary>
        private static bool HasRelation(AffectedListModel source, List<AffectedListModel> targets)
        {
            return targets.Any(x => x.ListUrl == source.ListUrl
                                    && x.Fields.Any(y => source.Fields.Contains(y)));
        }

        /// <summary>
        /// Tests whether the current model's own reads overlap its own writes, and returns a result
        /// listing just the current model when they do.
        /// </summary>
        private LoopVerificationModel VerifySelfLoop(AffectedModel modelToVerify)
        {
            LoopVerificationModel loopVerification = new LoopVerificationModel();

            List<AffectedModel> modelsToVerify = new List<AffectedModel> { currentAffectedModel }; 
            if (this.IsLoopExists(modelsToVerify))
            {
                loopVerification.HasLoop = true;
                var models = modelsToVerify;
                loopVerification.ModelsInLoop = models;
            }

            return loopVerification;
        }
    }
}
