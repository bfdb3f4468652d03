/*
 * Owns the three save records, registers them with the database and loads each one. It then moves
 * any pending stage coins left in PlayerPrefs into the coin total.
 */
using AlriLin.DI;
using AlriLin.Semantic;
using UniRx;

namespace _DrawDotGame.Scripts.Saving
{
    public class UserDatabase : Database<UserDatabase>
    {
        public StageCoinRecord StageCoinRecord { get; } = new StageCoinRecord();

        public HintRecord HintRecord { get; } = new HintRecord();

        public CoinRecord CoinRecord { get; } = new CoinRecord();
        
        protected override void InstallBindings(ModuleInject inject)
        {
            base.InstallBindings(inject);
            StageCoinRecord.AddTo(this);
            HintRecord.AddTo(this);
            CoinRecord.AddTo(this);

            StageCoinRecord.LoadAsObservable().Subscribe();
            HintRecord.LoadAsObservable().Subscribe();
            CoinRecord.LoadAsObservable().Subscribe();

            // For example, a pending total of 5 adds 5 coins. ResetPreGetCoin then deletes the
            // pending key, so the next start does not add those coins again.
            if (0 < StageCoinRecord.PreGetCoinCountProperty.Value)
            {
                CoinRecord.UpdateCoinCountAsObservable(StageCoinRecord.PreGetCoinCountProperty.Value).Subscribe();
                StageCoinRecord.ResetPreGetCoin();
            }
        }
    }
}
