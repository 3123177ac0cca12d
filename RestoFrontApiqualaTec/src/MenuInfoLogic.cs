/*
 * Builds a menu snapshot for the host terminal group from the plugin context: terminal groups,
 * menu sections, dishes sold in that group's halls, and the product groups those dishes sit in.
 * When the "load_modifiers" setting is "true", it also returns modifiers and group modifiers.
 * SynchronizedMenuLoad allows one load per instance at a time and calls GetMenuInfo. GetMenuInfo
 * reads settings first, then products, then a map from compound item templates to modifier
 * schemes. While converting dishes it collects the ids of referenced modifiers into a shared set,
 * which then picks which products are returned as modifiers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.qualaTec.exceptions;
using Resto.Front.Api.qualaTec.mono.processors.dto.menuInfo;
using Resto.Front.Api.qualaTec.mono.processors.logic;
using Resto.Front.Api.qualaTec.mono.utils;
using Object = System.Object;

namespace Resto.Front.Api.qualaTec
{
    public class MenuInfoLogic
    {
        /// <summary>
        /// Name and synthetic id "0" for the group used when a product, dish or modifier has no
        /// parent group.
        /// </summary>
        private static readonly string TOP_GROUP_NAME = "Без групи";
        private static readonly string TOP_GROUP_ID = "0";
        private readonly PropertyHolder propertyHolder;

        /// <summary>
        /// Set by SetMenuProperties at the start of every load and read by GetMenuInfo and
        /// GetDishInfo, so it only holds a valid value once a load has begun.
        /// </summary>
        private bool modifiersEnabled;

        public MenuInfoLogic(PropertyHolder propertyHolder)
        {
            this.propertyHolder = propertyHolder;
        }

        /// <summary>
        /// Does not block. Monitor.TryEnter(this) returns at once, and if another thread holds this
        /// instance's lock a MenuLoadException is thrown instead of waiting. The lock is released
        /// in finally only when it was taken. Because the lock is the instance itself, two
        /// different MenuInfoLogic objects do not exclude each other.
        /// </summary>
        public MenuResponse SynchronizedMenuLoad(string rId)
        {
            var lockTaken = false;
            try
            {
                lockTaken = Monitor.TryEnter(this);
                if (!lockTaken)
                {
                    throw new MenuLoadException("Menu load already started");
                }
                
                return GetMenuInfo(rId);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(this);
                }
            }
        }

        /// <summary>
        /// SetMenuProperties must run first because every later step reads modifiersEnabled. The
        /// product list is materialised once and reused both for dish filtering and for the
        /// modifier lookup.
        /// </summary>
        private MenuResponse GetMenuInfo(string rId)
        {
            SetMenuProperties();

            var menuInfo = new MenuResponse(rId)
            {
                HostTerminalsGroup = ExtractHostTerminalsGroup(),
                TerminalsGroups = ExtractTerminalsGroups(),
                MenuSections = ExtractMenuSections()
            };

            var allProducts = PluginContext.Operations.GetAllProducts().ToList();

            var restaurantProductsInfo = GetRestaurantProductsInfo(allProducts);
            var modifierSchemeMap = GetModifierSchemeMap();
            
            // Besides the dishes, this also fills the set of modifier ids the dishes reference;
            // the set stays empty when modifiers are disabled.
            var dishesInfo = GetDishesInfo(restaurantProductsInfo.RestaurantProducts, modifierSchemeMap);

            menuInfo.Dishes = dishesInfo.Dishes;
            menuInfo.Groups = restaurantProductsInfo.GroupMap.Values.ToList();
            
            // With modifiers disabled, Modifiers and GroupModifiers are left unset on the
            // response.
            if (modifiersEnabled)
            {
                var groupModifiers = GetGroupModifiers(restaurantProductsInfo.RestaurantProducts, modifierSchemeMap);

                // GetModifiers adds each modifier's parent group to groupModifiers when it is
                // missing. GroupModifiers must therefore be read after this call, or those groups
                // would be left out.
                menuInfo.Modifiers = GetModifiers(allProducts, dishesInfo.Modifiers, groupModifiers);
                menuInfo.GroupModifiers = groupModifiers.Values.ToList();
            }

            return menuInfo;
        }

        /// <summary>
        /// A product is kept when it is not a modifier and is included in at least one section
        /// belonging to the host terminal group. The parent chain of each kept product is then
        /// added to the group map.
        /// </summary>
        private RestaurantMenuInfoDto GetRestaurantProductsInfo(List<IProduct> products)
        {
            // GetHostTerminalsGroup is called again inside the filter for every section, and each
            // section is compared to its result.
            var hallSet = PluginContext.Operations.GetRestaurantSections()
                .Where(s => s.TerminalsGroup.Equals(PluginContext.Operations.GetHostTerminalsGroup())).ToHashSet();

            var groupMap = new Dictionary<string, GroupInfo>();

            var restaurantProducts = products.Where(e => e.Type != ProductType.Modifier)
                .Where(e => e.GetIncludedInMenuSections().Any(s => hallSet.Contains(s))).ToList();

            // A kept product with no parent produces the synthetic top group entry with id "0".
            restaurantProducts.ForEach(e => FillParentGroups(e.TryGetParent(), groupMap));

            return new RestaurantMenuInfoDto
            {
                GroupMap = groupMap,
                RestaurantProducts = restaurantProducts,
            };
        }

        /// <summary>
        /// Returns only products whose id appears in the set of ids referenced by dishes, in the
        /// order of allProducts.
        /// </summary>
        private List<ModifierInfo> GetModifiers(List<IProduct> allProducts, HashSet<string> dishesModifiers, Dictionary<string, GroupModifierDto> groupModifiers)
        {
            return allProducts.Where(e => dishesModifiers.Contains(e.Id.ToString()))
                .Select(e => GetModifierFromProduct(e, e.TryGetParent(), groupModifiers)).ToList();
        }

        /// <summary>
        /// Combines two sources keyed by product group id. The first is group modifiers attached
        /// directly to restaurant products, deduplicated with GroupModifierComparer. The second is
        /// the group modifiers from the schemes of those products' templates, added only when the
        /// id is not yet present. GetModifierFromProduct can extend the returned dictionary later.
        /// </summary>
        private Dictionary<string, GroupModifierDto> GetGroupModifiers(List<IProduct> restaurantProducts, Dictionary<string, ModifierSchemeDto> modifierSchemeMap)
        {
            var groupModifierDtos = restaurantProducts.SelectMany(z => z.GetGroupModifiers() ?? Array.Empty<IGroupModifier>())
                .Distinct(new GroupModifierComparer()).Select(e => new GroupModifierDto
                {
                    Id = e.ProductGroup.Id.ToString(),
                    Name = e.ProductGroup.Name
                }).ToDictionary(e => e.Id, e => e);

            restaurantProducts.Where(e => e.Template != null && modifierSchemeMap.ContainsKey(e.Template.Id.ToString())).SelectMany(e =>
                {
                    // The lookup always succeeds here because the preceding Where already checked
                    // ContainsKey for the same key.
                    modifierSchemeMap.TryGetValue(e.Template.Id.ToString(), out var scheme);
                    return scheme.ShortGroupModifiersInfo;
                }).Distinct().Where(e => !groupModifierDtos.ContainsKey(e.Id)).ToList().ForEach(e => groupModifierDtos.Add(e.Id, e));
            
            return groupModifierDtos;
        }

        /// <summary>
        /// Walks up the parent chain recursively and stops at the first group already in the map,
        /// since its ancestors were added together with it. Example: for a product in C whose
        /// parent is B, whose parent is A, this adds C, B and A. A second product in C then adds
        /// nothing. A null group maps to the top group "0" with a null ParentId. A real top-level
        /// group also gets a null ParentId, not "0".
        /// </summary>
        private void FillParentGroups(IProductGroup group, IDictionary<string, GroupInfo> groupInfos)
        {
            var groupId = group?.Id.ToString() ?? TOP_GROUP_ID;
            if (groupInfos.ContainsKey(groupId))
            {
                return;
            }

            groupInfos.Add(groupId, new GroupInfo
            {
                Id = groupId,
                ParentId = group?.TryGetParent()?.Id.ToString(),
                Name = group?.Name ?? TOP_GROUP_NAME,
                MenuIndex = group?.MenuIndex ?? 0
            });

            var parent = group?.TryGetParent();
            if (parent == null)
            {
                return;
            }

            FillParentGroups(parent, groupInfos);
        }

        /// <summary>
        /// Modifiers are enabled only when the setting is exactly the string "true". The comparison
        /// is case-sensitive, so "True" or a missing key disables them.
        /// </summary>
        private void SetMenuProperties()
        {
            var loadModifiers = propertyHolder.GetSettingByKey("load_modifiers");
            modifiersEnabled = loadModifiers != null && "true".Equals(loadModifiers);

            DalrarelLogger.Info(
                $"{nameof(modifiersEnabled)} ==> {modifiersEnabled}; settings.load_modifiers ==> {loadModifiers}");
        }

        private List<TerminalsGroupDto> ExtractTerminalsGroups()
        {
            var terminalsGroups = PluginContext.Operations.GetTerminalsGroups();

            // Returns null rather than an empty list when the API returns no collection.
            if (terminalsGroups == null) return null;

            return terminalsGroups.Select(t =>
                    new TerminalsGroupDto
                    {
                        Id = t.Id.ToString(),
                        Name = t.Name
                    }
                    ).ToList();
        }

        /// <summary>
        /// Lists every restaurant section of every terminal group, unlike the product filter, which
        /// looks only at the host group's sections.
        /// </summary>
        private List<MenuSectionDto> ExtractMenuSections()
        {
            return PluginContext.Operations.GetRestaurantSections().Select(s => new MenuSectionDto
            {
                Id = s.Id.ToString(),
                Name = s.Name,
                TerminalGroupId = s.TerminalsGroup.Id.ToString()
            }).ToList();
        }

        /// <summary>
        /// Returns null when there is no host terminal group.
        /// </summary>
        private TerminalsGroupDto ExtractHostTerminalsGroup()
        {
            var hostTerminalsGroup = PluginContext.Operations.GetHostTerminalsGroup();

            if (hostTerminalsGroup != null)
            {
                return new TerminalsGroupDto()
                {
                    Id = hostTerminalsGroup.Id.ToString(),
                    Name = hostTerminalsGroup.Name
                };
            }

            return null;
        }

        /// <summary>
        /// Returns null, not an empty set, when the product has no sections. Null section entries
        /// are skipped.
        /// </summary>
        private HashSet<string> ExtractProductMenuSections(IProduct product)
        {
            var sections = product.GetIncludedInMenuSections();
            if (sections == null || !sections.Any())
            {
                return null;
            }

            return sections.Select(s => s?.Id.ToString())
                .Where(s => s != null)
                .ToHashSet();
        }

        /// <summary>
        /// One modifiers set is shared across all GetDishInfo calls, so it ends up holding the
        /// union of modifier ids across every dish.
        /// </summary>
        private DishesInfoDto GetDishesInfo(List<IProduct> restaurantDishes, Dictionary<string, ModifierSchemeDto> modifierSchemeMap)
        {
            var modifiers = new HashSet<string>();
            var dishInfoList = restaurantDishes
                .Select(e => GetDishInfo(e, modifiers, modifierSchemeMap)).ToList();
            return new DishesInfoDto
            {
                Dishes = dishInfoList,
                Modifiers = modifiers
            };
        }

        /// <summary>
        /// Builds one entry per compound item template, keyed by template id. Splittable modifiers
        /// are appended after the common ones, so each scheme's links list common modifiers first.
        /// ShortGroupModifiersInfo is what GetGroupModifiers merges for products that use this
        /// template.
        /// </summary>
        private Dictionary<string, ModifierSchemeDto> GetModifierSchemeMap()
        {
            var allCompoundItemTemplates = PluginContext.Operations.GetCompoundItemTemplates();
            return allCompoundItemTemplates.ToDictionary(e => e.Id.ToString(), e =>
            {
                var simpleModifiers =
                    PluginContext.Operations.GetCommonSimpleModifiers(e).ToList();
                var groupModifiers =
                    PluginContext.Operations.GetCommonGroupModifiers(e).ToList();

                var splittableGroupModifiers =
                    PluginContext.Operations.GetSplittableGroupModifiers(e).ToList();
                var splittableSimpleModifiers =
                    PluginContext.Operations.GetSplittableSimpleModifiers(e).ToList();

                DalrarelLogger.Info("Find " + simpleModifiers.Count + " simpleModifiers and "
                           + groupModifiers.Count + " groupModifiers and "
                           + splittableGroupModifiers.Count + " splittableGroupModifiers and "
                           + splittableSimpleModifiers.Count + " by template "
                           + e.Name + " id = " + e.Id);

                simpleModifiers.AddRange(splittableSimpleModifiers);
                groupModifiers.AddRange(splittableGroupModifiers);

                return new ModifierSchemeDto
                {
                    GroupModifierLinks = GetGroupModifierLinks(groupModifiers),
                    ModifierLinks = GetSimpleModifiers(simpleModifiers),
                    ShortGroupModifiersInfo = groupModifiers.Select(v => new GroupModifierDto
                    {
                        Id = v.ProductGroup.Id + "",
                        Name = v.ProductGroup.Name
                    }).ToList()
                };
            });
        }

        /// <summary>
        /// GroupId falls back to "0", matching the key FillParentGroups uses for parentless
        /// products. When modifiers are enabled, a dish whose template has a scheme takes that
        /// scheme's links and ModifierSchemeId. Otherwise it uses its own simple and group
        /// modifiers, treating null as empty.
        /// </summary>
        private DishInfo GetDishInfo(IProduct product, HashSet<string> modifiers, Dictionary<string, ModifierSchemeDto> modifierSchemeMap)
        {
            var dishInfo = new DishInfo
            {
                Id = product.Id.ToString(),
                GroupId = product.TryGetParent()?.Id.ToString() ?? TOP_GROUP_ID,
                Name = product.Name,
                Description = product.Description,
                Unit = product.MeasuringUnitName,
                Price = product.Price,
                Type = product.Type.ToString(),
                IsActive = product.IsActive,
                MenuSections = ExtractProductMenuSections(product),
                VendorCode = product.Number
            };

            DishCategoryHelper.FillDishCategory(dishInfo, product);
            DishCategoryHelper.FillDishTaxCategory(dishInfo, product);

            dishInfo.Scale = ProductConverter.ConvertScale(product.Scale);

            if (modifiersEnabled)
            {
                if (product.Template != null && modifierSchemeMap.TryGetValue(product.Template.Id.ToString(), out var modifierScheme))
                {
                    // The same list instances are assigned to every dish that uses this template.
                    dishInfo.Modifiers = modifierScheme.ModifierLinks;
                    dishInfo.GroupModifiers = modifierScheme.GroupModifierLinks;
                    dishInfo.ModifierSchemeId = product.Template.Id.ToString();
                }
                else
                {
                    var simpleModifiers = product.GetSimpleModifiers()?.ToList() ?? new List<ISimpleModifier>();
                    dishInfo.Modifiers = GetSimpleModifiers(simpleModifiers);

                    var groupModifiers = product.GetGroupModifiers()?.ToList() ?? new List<IGroupModifier>();
                    dishInfo.GroupModifiers = GetGroupModifierLinks(groupModifiers);
                }

                // Both branches above set Modifiers and GroupModifiers, which AddUsedModifiers
                // reads.
                AddUsedModifiers(dishInfo, modifiers);
            }

            return dishInfo;
        }

        /// <summary>
        /// Adds the ids of simple modifiers and of the children of group modifiers. The group ids
        /// themselves are not added, so a group only appears among modifiers through its child
        /// products.
        /// </summary>
        private void AddUsedModifiers(DishInfo dishInfo, ISet<string> usedModifiers)
        {
            var usedSimpleModifiers = dishInfo.Modifiers.Select(e => e.Id).ToList();
            var usedGroupModifiers = dishInfo.GroupModifiers.SelectMany(e => e.ChildModifiers.Select(v => v.Id)).ToList();
            usedSimpleModifiers.Concat(usedGroupModifiers).Distinct().Where(e => !usedModifiers.Contains(e)).ToList()
                .ForEach(e => usedModifiers.Add(e));
        }

        /// <summary>
        /// Each group modifier becomes a link holding the group id, its minimum and maximum amounts
        /// and the free-of-charge amount. Each child becomes a ModifierLink with its product id and
        /// its default, minimum and maximum amounts. Children are given no FreeAmount.
        /// </summary>
        private List<GroupModifierLink> GetGroupModifierLinks(List<IGroupModifier> groupModifiers)
        {
            return groupModifiers.Select(groupModifier =>
            {
                var result = new GroupModifierLink(groupModifier.ProductGroup.Id.ToString(),
                    groupModifier.MinimumAmount, groupModifier.MaximumAmount)
                {
                    FreeAmount = groupModifier.FreeOfChargeAmount
                };

                result.ChildModifiers = groupModifier.Items.Select(childModifier => new ModifierLink(
                    childModifier.Product.Id.ToString(),
                    childModifier.DefaultAmount,
                    childModifier.MinimumAmount,
                    childModifier.MaximumAmount
                )).ToList();

                return result;
            }).ToList();
        }

        /// <summary>
        /// Each simple modifier becomes a ModifierLink with its product id, default, minimum and
        /// maximum amounts, plus the free-of-charge amount.
        /// </summary>
        private List<ModifierLink> GetSimpleModifiers(List<ISimpleModifier> simpleModifiers)
        {
            return simpleModifiers.Select(e => new ModifierLink(e.Product.Id.ToString(), e.DefaultAmount,
                e.MinimumAmount, e.MaximumAmount)
            {
                FreeAmount = e.FreeOfChargeAmount
            }).ToList();
        }

        /// <summary>
        /// A modifier without a parent group is placed in the top group "0". As a side effect, the
        /// modifier's group is registered in groupModifiers when missing. That group then appears
        /// in the response's GroupModifiers even when no dish uses it as a group modifier.
        /// </summary>
        private ModifierInfo GetModifierFromProduct(IProduct product, IProductGroup group,
            Dictionary<string, GroupModifierDto> groupModifiers)
        {
            string tmpGroupName;
            string tmpGroupId;
            if (group == null)
            {
                tmpGroupId = TOP_GROUP_ID;
                tmpGroupName = TOP_GROUP_NAME;
            }
            else
            {
                tmpGroupId = group.Id.ToString();
                tmpGroupName = group.Name;
            }

            var modifierInfo = new ModifierInfo(
                product.Id.ToString(), tmpGroupId,
                product.Name, product.Description,
                product.MeasuringUnitName,
                product.Price, product.IsActive
            )
            {
                Scale = ProductConverter.ConvertScale(product.Scale),
                VendorCode = product.Number
            };

            if (!groupModifiers.ContainsKey(tmpGroupId))
            {
                groupModifiers.Add(tmpGroupId, new GroupModifierDto
                {
                    Id = tmpGroupId,
                    Name = tmpGroupName
                });
            }

            DishCategoryHelper.FillDishCategory(modifierInfo, product);
            DishCategoryHelper.FillDishTaxCategory(modifierInfo, product);

            return modifierInfo;
        }
    }
}
