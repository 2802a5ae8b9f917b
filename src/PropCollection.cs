/*
 * Keeps each prop's sub-prop list in step with the collection: after the base class initializes,
 * adds or removes, every list is cleared and then rebuilt from the sub-props' master ids.
 */
using System;
using System.Collections.Generic;
using ZenriVel.DotNetShared.NameIdCollection;

namespace ZenriVel.Preview;
public class PropCollection : SharedObjectSubCollection<PropClass> {

    #region Overrides
    public override void InitCollection( IProgress<int>? progress = null ) {
        base.InitCollection( progress );
        UpdateMasterProps();
    }

    public override void Add( IEnumerable<PropClass> newItems ) {
        base.Add( newItems );
        UpdateMasterProps();
    }

    public override void Remove( IEnumerable<PropClass> items ) {
        base.Remove( items );
        UpdateMasterProps();
    }
    #endregion

    private void UpdateMasterProps() {
        foreach( PropClass prop in this ) {
            prop.ResetPropList();
        }

        foreach( PropClass prop in this ) {
            if( prop.IsSubProp ) {
                PropClass? parentProp = FindById( prop.MasterPropId );
                // A sub-prop whose parent is missing, or is itself a sub-prop, stays unattached,
                // so nesting is only one level deep.
                if( parentProp is not null && !parentProp.IsSubProp ) {
                    parentProp.AddSubProp( prop );
                }
            }
        }
    }
}
