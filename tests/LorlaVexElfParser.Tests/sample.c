/* Small firmware-like image for the ELF XML tests:
   gcc -m32 -gdwarf-4 -O0 -nostdlib -static -Wl,-e,main sample.c -o sample.elf */
typedef unsigned short speed_t;

enum gear { GEAR_PARK, GEAR_FIRST, GEAR_SECOND, GEAR_COUNT };

struct limits {
    char tag;
    speed_t maximum;
    int table[4];
};

typedef struct limits limits_t;

int counter = 7;
int samples[8] = { 1, 2, 3 };
struct limits engine_limits = { 'e', 6000, { 1, 2, 3, 4 } };
limits_t pump_limits;
enum gear current_gear = GEAR_FIRST;
speed_t gear_speed[GEAR_COUNT];
int *sample_cursor = &samples[0];
extern int external_only __attribute__((weak));
static int hidden_total;

int main(void)
{
    int local = counter;
    hidden_total += local + samples[1] + gear_speed[GEAR_SECOND] + *sample_cursor + (&external_only != 0);
    for (;;)
    {
    }
    return 0;
}
