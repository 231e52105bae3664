# ELF32 test input for the object-file readers: an application id array with its initial value,
# an external int, a file-static int and a structure, described by hand-written DWARF 2 in the
# form embedded compilers write (array entries carry byte and stride sizes).
# Build: gcc -m32 -nostdlib -no-pie -Wl,--build-id=none application.s -o application.abs
	.data
	.globl	ApplicationId
ApplicationId:
	.ascii	"PUMP-1\0\0"
	.globl	Counter
Counter:
	.long	1234
LocalCount:
	.long	-7
	.globl	Gains
Gains:
	.short	10, 20
	.text
	.globl	_start
_start:
	ret

	.section .debug_abbrev,"",@progbits
	.uleb128 1, 0x11		# compile unit
	.byte	1
	.uleb128 0x03, 0x08		# name, string
	.uleb128 0x13, 0x0b		# language, data1
	.uleb128 0, 0
	.uleb128 2, 0x24		# base type
	.byte	0
	.uleb128 0x03, 0x08
	.uleb128 0x3e, 0x0b		# encoding, data1
	.uleb128 0x0b, 0x0b		# byte size, data1
	.uleb128 0, 0
	.uleb128 3, 0x01		# array type
	.byte	0
	.uleb128 0x49, 0x13		# type, ref4
	.uleb128 0x0b, 0x0f		# byte size, udata
	.uleb128 0x2e, 0x0f		# stride size (bits), udata
	.uleb128 0, 0
	.uleb128 4, 0x34		# external variable
	.byte	0
	.uleb128 0x03, 0x08
	.uleb128 0x49, 0x13
	.uleb128 0x3f, 0x0c		# external, flag
	.uleb128 0x02, 0x0a		# location, block1
	.uleb128 0, 0
	.uleb128 5, 0x34		# file-static variable
	.byte	0
	.uleb128 0x03, 0x08
	.uleb128 0x49, 0x13
	.uleb128 0x02, 0x0a
	.uleb128 0, 0
	.uleb128 6, 0x13		# structure type
	.byte	1
	.uleb128 0x03, 0x08
	.uleb128 0x0b, 0x0b
	.uleb128 0, 0
	.uleb128 7, 0x0d		# member
	.byte	0
	.uleb128 0x03, 0x08
	.uleb128 0x49, 0x13
	.uleb128 0x38, 0x0a		# data member location, block1 (DW_OP_plus_uconst)
	.uleb128 0, 0
	.byte	0

	.section .debug_info,"",@progbits
cu:
	.long	cu_end - cu_version
cu_version:
	.value	2
	.long	0			# abbreviation table offset
	.byte	4			# address size
	.uleb128 1
	.string	"app.c"
	.byte	1
type_char:
	.uleb128 2
	.string	"char"
	.byte	6, 1			# signed char, 1 byte
type_int:
	.uleb128 2
	.string	"int"
	.byte	5, 4			# signed, 4 bytes
type_short:
	.uleb128 2
	.string	"short"
	.byte	5, 2
type_id:
	.uleb128 3
	.long	type_char - cu
	.uleb128 8, 8			# 8 bytes of 8-bit elements
type_gains:
	.uleb128 6
	.string	"gains"
	.byte	4
	.uleb128 7
	.string	"p"
	.long	type_short - cu
	.byte	2, 0x23, 0
	.uleb128 7
	.string	"i"
	.long	type_short - cu
	.byte	2, 0x23, 2
	.byte	0			# end of members
	.uleb128 4
	.string	"ApplicationId"
	.long	type_id - cu
	.byte	1
	.byte	5, 0x03
	.long	ApplicationId
	.uleb128 4
	.string	"Counter"
	.long	type_int - cu
	.byte	1
	.byte	5, 0x03
	.long	Counter
	.uleb128 5
	.string	"LocalCount"
	.long	type_int - cu
	.byte	5, 0x03
	.long	LocalCount
	.uleb128 4
	.string	"Gains"
	.long	type_gains - cu
	.byte	1
	.byte	5, 0x03
	.long	Gains
	.byte	0			# end of compile unit children
cu_end:
