/*
 * Lazily created singleton that hands out one cached instance of each DAO, building it on first
 * request. For the DAOs that derive from BaseDbHelper, first construction also creates their
 * table. ShopConfigDao is cached for a single shop id and rebuilt when a different id is
 * requested. SetEmpty drops the singleton and every cached DAO, so the next Get builds them again,
 * re-running table creation and OpDetailLogDao's constructor cleanup of old rows.
 */
using weltator.util;

namespace weltator.module.database.dbhelper
{
    public class DaoManager
    {
        private static DaoManager _sInstance;

        private DaoManager()
        {
        }

        private ProductDao _mDaoProJson;

        private OfflineOrderDao _mDaoOfflineOrder;

        private HangupOrderDao _mDaoHangupOrder;

        private ShoppingCartProDao _mDaoShoppingCartPro;

        private PromotionPlanDao _mDaoPromotionPlan;

        private PromotionActivityDao _mDaoPromotionActivity;

        private PrinterDao _mDaoPrinter;

        private ShopConfigDao _mDaoShopConfig;

        private OpLogDao _opLogDao;

        private OpDetailLogDao _opDetailLogDao;
 

        public static DaoManager Get()
        {
            // Creates the instance on the first call; later calls return the same one until
            // SetEmpty clears it.
            return _sInstance ?? (_sInstance = new DaoManager());
        }

        public ProductDao ProductDao()
        {
            return _mDaoProJson ?? (_mDaoProJson = new ProductDao());
        }

        public OfflineOrderDao OfflineOrderDao()
        {
            return _mDaoOfflineOrder ?? (_mDaoOfflineOrder = new OfflineOrderDao());
        }

        public HangupOrderDao HangupOrderDao()
        {
            return _mDaoHangupOrder ?? (_mDaoHangupOrder = new HangupOrderDao());
        }

        public ShoppingCartProDao ShoppingCartProDao()
        {
            return _mDaoShoppingCartPro ?? (_mDaoShoppingCartPro = new ShoppingCartProDao());
        }

        public PromotionPlanDao PromotionPlanDao()
        {
            return _mDaoPromotionPlan ?? (_mDaoPromotionPlan = new PromotionPlanDao());
        }
        public PromotionActivityDao PromotionActivityDao()
        {
            return _mDaoPromotionActivity ?? (_mDaoPromotionActivity = new PromotionActivityDao());
        }

        public PrinterDao PrinterDao()
        {
            return _mDaoPrinter ?? (_mDaoPrinter = new PrinterDao());
        }

        public OpLogDao OpLogDao()
        {
            return _opLogDao ?? (_opLogDao = new OpLogDao());
        }

        public OpDetailLogDao OpDetailLogDao()
        {
            return _opDetailLogDao ?? (_opDetailLogDao = new OpDetailLogDao());
        }

        public ShopConfigDao ShopConfigDao(string shopId)
        {
            // A cached instance is discarded when its ShopId differs from the requested one. For
            // example, a DAO built for shop A is replaced when B is requested, and requesting A
            // again then builds yet another.
            if (_mDaoShopConfig!=null&&!_mDaoShopConfig.ShopId.Equals(shopId))
            {
                _mDaoShopConfig = null;
            }
            return _mDaoShopConfig ?? (_mDaoShopConfig = new ShopConfigDao(shopId));
        }

        /// <summary>
        /// Callers that kept references to earlier DAOs can still use them; only the manager's
        /// cache is cleared.
        /// </summary>
        public static void SetEmpty()
        {
            if (_sInstance != null)
            {
                _sInstance._mDaoOfflineOrder = null;
                _sInstance._mDaoProJson = null;
                _sInstance._mDaoHangupOrder = null;
                _sInstance._mDaoShoppingCartPro = null;
                _sInstance._mDaoPromotionActivity = null;
                _sInstance._mDaoPromotionPlan = null;
                _sInstance._mDaoPrinter = null;
                _sInstance._mDaoShopConfig = null;
                _sInstance._opLogDao = null;
                _sInstance._opDetailLogDao = null;
            }
            _sInstance = null;
        }
    }
}
