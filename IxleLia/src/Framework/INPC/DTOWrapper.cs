/*
 * Exposes a data object through change-notifying properties and keeps an observable collection of
 * wrappers in step with a plain list of data objects. GetValue and SetValue take the calling
 * member's name and use reflection to find the same-named public property on the object's runtime
 * type, so each wrapper property must share its name with a property of the data object.
 * RegisterCollection subscribes once to the wrapper collection and copies every add and remove
 * into the model list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using IxleLia.Annotations;

namespace IxleLia.Framework.INPC
{
    public class DTOWrapper<T>: Observable
    {
        public T DTO { get; private set; }

        public DTOWrapper([NotNull]T dto)
        {
            if(dto == null) throw new ArgumentNullException("dto");
            DTO = dto;
        }

        protected bool SetValue<TValue>(TValue value, [CallerMemberName] string propertyName = null)
        {
            var setterProperty = DTO.GetType().GetProperty(propertyName);
            // object.Equals compares the stored and new values, so setting an equal value raises
            // no notification and returns false; a name with no matching property makes
            // GetProperty return null and this call throw.
            if (!Equals(setterProperty.GetValue(DTO), value))
            {
                setterProperty.SetValue(DTO, value);
                OnPropertyChanged(propertyName);
                return true;
            }
            return false;
        }

        protected TValue GetValue<TValue>([CallerMemberName] string propertyName = null)
        {
            var getterProperty = DTO.GetType().GetProperty(propertyName);
            // The cast throws when the stored value is not a TValue, or when it is null and TValue
            // is a value type.
            return (TValue)getterProperty.GetValue(DTO);
        }

        protected void RegisterCollection<TWrapper, TModel>(ObservableCollection<TWrapper> wrapperCollection,
                                                            List<TModel> modelCollection,
                                                            Action<TWrapper> oldItemAction = null,
                                                            Action<TWrapper> newItemAction = null,
                                                            Action<ObservableCollection<TWrapper>> finalAction = null)
            where TWrapper : DTOWrapper<TModel>
        {
            wrapperCollection.CollectionChanged += (s, e) =>
                {
                    // A reset carries no old items, so rebuild the model from the wrapper collection
                    if (e.Action == NotifyCollectionChangedAction.Reset)
                    {
                        modelCollection.Clear();
                        modelCollection.AddRange(wrapperCollection.Select(w => w.DTO));
                    }

                    // Remove from the model in any case if oldItems is not null
                    if (e.OldItems != null)
                    {
                        foreach (var item in e.OldItems.Cast<TWrapper>())
                        {
                            modelCollection.Remove(item.DTO);
                            // Action after old item removal
                            if (oldItemAction != null) oldItemAction(item);
                        }
                    }

                    // Only add to models if NewItems is not null (ie., the are new items, not like Clear or something else)
                    if (e.NewItems != null)
                    {
                        foreach (var item in e.NewItems.Cast<TWrapper>())
                        {
                            modelCollection.Add(item.DTO);
                            // Action after new item addition
                            if (newItemAction != null) newItemAction(item);
                        }
                    }

                    // Finally perform action if not null
                    if (finalAction != null) finalAction(wrapperCollection);
                };
        }
    }
}
